// Stand-in of the device: Android.Views.ViewGroup, a view holding child views, and its layout parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// Keeps its children in a locked list and sets each child's Parent on add and remove, but
    /// measures and lays out nothing.
    /// </summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>A copy of the children, safe to walk while the app changes the tree.</summary>
        internal View[] Children
        {
            get { lock (_children) return _children.ToArray(); }
        }

        public int ChildCount
        {
            get { lock (_children) return _children.Count; }
        }

        public View GetChildAt(int index)
        {
            lock (_children) return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child == null) throw new Java.Lang.IllegalArgumentException("Cannot add a null child view to a ViewGroup");
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            lock (_children)
            {
                // An index above the child count appends the child here, while Android's ViewGroup
                // throws IndexOutOfBoundsException for it; -1 appends in both.
                if (index < 0 || index > _children.Count) _children.Add(child);
                else _children.Insert(index, child);
            }
            child.Parent = this;
            OnChildAdded(child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            if (@params != null) child.LayoutParameters = @params;
            AddView(child, -1);
        }

        public virtual void RemoveView(View child)
        {
            bool removed;
            lock (_children) removed = _children.Remove(child);
            if (removed) child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in Children) RemoveView(c);
        }

        internal virtual void OnChildAdded(View child)
        {
        }

        public override View FindViewById(int id)
        {
            if (id == NoId) return null;
            if (Id == id) return this;
            foreach (var child in Children)
            {
                var found = child.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }

        internal override IEnumerable<View> ShownChildren => Children.Where(c => c.Visibility == ViewStates.Visible);

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            foreach (var c in Children) w.WriteView(c, depth);
        }

        /// <summary>How big a child wants to be in its parent.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
