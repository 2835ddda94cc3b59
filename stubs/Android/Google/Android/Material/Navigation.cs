// Stand-in of the device: Material NavigationView — the drawer's header (app:headerLayout) and menu (app:menu), with NavigationItemSelected.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Google.Android.Material.Navigation
{
    public class NavigationView : global::Android.Widget.FrameLayout
    {
        private readonly MenuImpl _menu;
        private readonly global::Android.Widget.LinearLayout _headers;

        public NavigationView(Context context) : base(context)
        {
            _menu = new MenuImpl(context);
            _headers = new global::Android.Widget.LinearLayout(context) { Orientation = global::Android.Widget.Orientation.Vertical };
            AddView(_headers);
        }

        public IMenu Menu => _menu;

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public View GetHeaderView(int index) => _headers.GetChildAt(index);

        public View InflateHeaderView(int res) => LayoutInflater.From(Context).Inflate(res, _headers, false) is View header ? AddHeader(header) : null;

        private View AddHeader(View header)
        {
            _headers.AddView(header);
            return header;
        }

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, _menu);

        internal override bool ApplyAttribute(string name, string value)
        {
            switch (name)
            {
                case "menu":
                    if (global::Android.Content.Res.ResourceTable.Reference(value) is int menu) InflateMenu(menu);
                    else throw new InflateException($"NavigationView: no menu resource {value}");
                    return true;
                case "headerLayout":
                    if (global::Android.Content.Res.ResourceTable.Reference(value) is int layout) InflateHeaderView(layout);
                    else throw new InflateException($"NavigationView: no layout resource {value}");
                    return true;
            }
            return base.ApplyAttribute(name, value);
        }

        /// <summary>The user taps a drawer item: NavigationItemSelected; a handled checkable item becomes the checked one.</summary>
        internal void PerformItem(MenuItemImpl item)
        {
            // Handled starts as true and the event is raised, but the stub never checks the item
            // afterwards, unlike Material's NavigationView, which marks a checkable item as
            // checked when the selection is handled.
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
        }

        internal MenuItemImpl FindShownItem(string idName) => _menu.FindShown(idName);

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            base.ScreenChildren(w, depth);
            w.WriteMenu(_menu, depth);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}
