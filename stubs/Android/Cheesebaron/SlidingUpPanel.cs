// Stand-in of the device: Cheesebaron.SlidingUpPanel.SlidingUpPanelLayout — main content plus a panel that expands and collapses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Cheesebaron.SlidingUpPanel
{
    public class SlidingUpPanelLayout : ViewGroup
    {
        private bool _expanded;

        public SlidingUpPanelLayout(Context context) : base(context)
        {
        }

        public bool IsExpanded => _expanded;
        public bool IsUsingDragViewTouchEvents { get; set; }
        public View DragView { get; set; }

        public event EventHandler<SlidingUpPanelEventArgs> PanelExpanded;
        public event EventHandler<SlidingUpPanelEventArgs> PanelCollapsed;

        /// <summary>The panel (second child) slides up; PanelExpanded when it is there (posted).</summary>
        public bool ExpandPane() => Move(true);

        public bool CollapsePane() => Move(false);

        private bool Move(bool expand)
        {
            if (_expanded == expand) return false;
            _expanded = expand;
            var panel = GetChildAt(1);
            StandIn.Device.Post(() =>
            {
                if (_expanded != expand) return;
                if (expand) PanelExpanded?.Invoke(this, new SlidingUpPanelEventArgs(panel));
                else PanelCollapsed?.Invoke(this, new SlidingUpPanelEventArgs(panel));
            });
            return true;
        }

        /// <summary>While collapsed only the top of the panel (its first shown child) is on the screen.</summary>
        private View PanelTop(View panel) => panel is ViewGroup g ? g.Children.FirstOrDefault(c => c.Visibility == ViewStates.Visible) : panel;

        internal override IEnumerable<View> ShownChildren
        {
            get
            {
                var panel = GetChildAt(1);
                foreach (var c in base.ShownChildren)
                {
                    if (c != panel || _expanded) yield return c;
                    else if (PanelTop(c) is View top) yield return top;
                }
            }
        }

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            var panel = GetChildAt(1);
            foreach (var c in Children)
            {
                if (c == panel && !_expanded)
                {
                    if (c.Visibility == ViewStates.Visible && PanelTop(c) is View top) w.WriteView(top, depth);
                }
                else w.WriteView(c, depth);
            }
        }

        internal override void ScreenMarks(List<string> marks)
        {
            marks.Add(_expanded ? "panel expanded" : "panel collapsed");
            base.ScreenMarks(marks);
        }
    }

    public class SlidingUpPanelEventArgs : EventArgs
    {
        public SlidingUpPanelEventArgs(View panel)
        {
            Panel = panel;
        }

        public View Panel { get; }
    }
}
