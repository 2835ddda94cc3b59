// Stand-in of the device: AndroidX DrawerLayout — the content plus a drawer child (layout_gravity start) that opens and closes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        private bool _open;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public void AddDrawerListener(IDrawerListener listener)
        {
            if (listener != null) _listeners.Add(listener);
        }

        /// <summary>The drawer: the child with layout_gravity start/left/end/right, else a NavigationView child.</summary>
        internal View Drawer =>
            Children.FirstOrDefault(c => c.LayoutGravity != null && (c.LayoutGravity.Contains("start") || c.LayoutGravity.Contains("left") || c.LayoutGravity.Contains("end") || c.LayoutGravity.Contains("right")))
            ?? Children.FirstOrDefault(c => c is Google.Android.Material.Navigation.NavigationView);

        /// <summary>
        /// The gravity is ignored here; DrawerLayout checks the drawer placed at that gravity.
        /// </summary>
        public bool IsDrawerOpen(int drawerGravity) => _open && Drawer != null;
        public bool IsDrawerOpen(View drawer) => _open && drawer != null && drawer == Drawer;

        /// <summary>
        /// The argument is ignored and a missing drawer means no change, where DrawerLayout throws
        /// IllegalArgumentException for a gravity without a drawer or a view that is not one.
        /// </summary>
        public void OpenDrawer(int gravity) => SetOpen(true);
        public void OpenDrawer(View drawerView) => SetOpen(true);
        public void CloseDrawer(int gravity) => SetOpen(false);
        public void CloseDrawer(View drawerView) => SetOpen(false);
        public void CloseDrawers() => SetOpen(false);

        /// <summary>Opens or closes the drawer; the listeners and events hear of it when the slide has ended (posted).</summary>
        private void SetOpen(bool open)
        {
            var drawer = Drawer;
            if (drawer == null || _open == open) return;
            _open = open;
            // Nothing slides here: listeners get one offset of 0 or 1 and only state 0, without
            // the dragging or settling states DrawerLayout reports.
            StandIn.Device.Post(() =>
            {
                if (_open != open) return;
                foreach (var l in _listeners.ToArray())
                {
                    l.OnDrawerSlide(drawer, open ? 1f : 0f);
                    if (open) l.OnDrawerOpened(drawer);
                    else l.OnDrawerClosed(drawer);
                    l.OnDrawerStateChanged(0);
                }
                if (open) DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
                else DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
            });
        }

        internal override IEnumerable<View> ShownChildren
        {
            get
            {
                var drawer = Drawer;
                return base.ShownChildren.Where(c => c != drawer || _open);
            }
        }

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            var drawer = Drawer;
            foreach (var c in Children)
            {
                if (c == drawer && !_open)
                {
                    if (c.Visibility == ViewStates.Visible) w.Line(depth, c.ScreenTypeName + (c.IdName != null ? " " + c.IdName : "") + " [drawer closed]");
                }
                else w.WriteView(c, depth);
            }
        }

        internal override void ScreenMarks(List<string> marks)
        {
            if (_open) marks.Add("drawer open");
            base.ScreenMarks(marks);
        }

        public interface IDrawerListener : Java.Lang.IJavaObject
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }
    }
}
