// Stand-in of the device: AndroidX RecyclerView — rows really created and bound by the app's adapter (on the main thread,
// as on the next layout pass), LinearLayoutManager, and ItemTouchHelper whose swipe reaches the callback's OnSwiped.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private bool _dirty;
        private bool _flushPosted;

        public RecyclerView(Context context) : base(context)
        {
        }

        private LayoutManager _layoutManager;
        /// <summary>
        /// The manager is only stored, so rows show even with none set, unlike AndroidX, which
        /// skips layout until a layout manager is attached; orientation and reverse layout never
        /// change the rows.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;

        private ItemAnimator _itemAnimator;
        public void SetItemAnimator(ItemAnimator animator) => _itemAnimator = animator;

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Detach(this);
            _adapter = adapter;
            adapter?.Attach(this);
            lock (_holders)
            {
                foreach (var h in _holders) { h.Position = -1; RemoveView(h.ItemView); }
                _holders.Clear();
            }
            MarkDirty();
        }

        internal ItemTouchHelper TouchHelper { get; set; }

        /// <summary>The adapter's data changed: rows are created and bound again on the main thread.</summary>
        internal void MarkDirty()
        {
            lock (_holders)
            {
                _dirty = true;
                if (_flushPosted) return;
                _flushPosted = true;
            }
            StandIn.Device.Post(() =>
            {
                lock (_holders) _flushPosted = false;
                Flush();
            });
        }

        /// <summary>Makes the rows match the adapter: one view holder per position (created when missing), each bound to its position.</summary>
        internal void Flush()
        {
            lock (_holders)
            {
                if (!_dirty) return;
                _dirty = false;
            }
            var adapter = _adapter;
            var count = adapter?.ItemCount ?? 0;
            // Unlike AndroidX, which creates only the rows that fit on screen and recycles their
            // holders, every position gets a holder of its own here, and all of them are bound
            // again on each flush.
            for (int i = 0; i < count; i++)
            {
                var type = adapter.GetItemViewType(i);
                ViewHolder holder;
                lock (_holders) holder = i < _holders.Count ? _holders[i] : null;
                if (holder == null || holder.ItemViewType != type)
                {
                    var created = adapter.OnCreateViewHolder(this, type)
                        ?? throw new Java.Lang.IllegalStateException("OnCreateViewHolder returned null");
                    if (created.ItemView == null) throw new Java.Lang.IllegalArgumentException("itemView may not be null");
                    created.ItemViewType = type;
                    if (created.ItemView.Parent != null)
                        throw new Java.Lang.IllegalStateException("ViewHolder views must not be attached when created. Ensure that you are not passing 'true' to the attachToRoot parameter of LayoutInflater.inflate(..., boolean attachToRoot)");
                    lock (_holders)
                    {
                        if (holder != null)
                        {
                            holder.Position = -1;
                            RemoveView(holder.ItemView);
                            _holders[i] = created;
                        }
                        else _holders.Add(created);
                    }
                    AddView(created.ItemView, i);
                    holder = created;
                }
                holder.Position = i;
                adapter.OnBindViewHolder(holder, i);
            }
            lock (_holders)
            {
                while (_holders.Count > count)
                {
                    var last = _holders[_holders.Count - 1];
                    _holders.RemoveAt(_holders.Count - 1);
                    last.Position = -1;
                    RemoveView(last.ItemView);
                }
            }
        }

        internal ViewHolder[] Holders
        {
            get { lock (_holders) return _holders.ToArray(); }
        }

        internal override IEnumerable<View> ShownChildren
        {
            get
            {
                Flush();
                return base.ShownChildren;
            }
        }

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            try
            {
                Flush();
            }
            catch (Exception e)
            {
                w.Line(depth, $"(rows failed: {e.GetType().Name}: {e.Message})");
                return;
            }
            var holders = Holders;
            if (holders.Length == 0) w.Line(depth, "(no rows)");
            for (int i = 0; i < holders.Length; i++) w.WriteRow(holders[i].ItemView, i, depth, false);
        }

        /// <summary>The user swipes row n (0-based) to the left (ItemTouchHelper.Left) or right.</summary>
        internal void SwipeRow(int position, int direction)
        {
            Flush();
            var holders = Holders;
            if (position < 0 || position >= holders.Length) throw new ArgumentException($"no row {position + 1} (the list has {holders.Length})");
            var helper = TouchHelper;
            // Start and End are not turned into Left and Right here, unlike AndroidX, which
            // converts them by layout direction, so a callback that swipes only by Start or End
            // allows neither Left nor Right in this stub.
            if (helper == null || (helper.SwipeCallback.SwipeDirsOf(this, holders[position]) & direction) == 0)
                throw new InvalidOperationException("the rows of this list do not swipe that way");
            helper.Swipe(this, holders[position], direction);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> _views = new List<RecyclerView>();

            protected Adapter()
            {
            }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;

            internal void Attach(RecyclerView view) { lock (_views) _views.Add(view); }
            internal void Detach(RecyclerView view) { lock (_views) _views.Remove(view); }

            private void Changed()
            {
                RecyclerView[] views;
                lock (_views) views = _views.ToArray();
                foreach (var v in views) v.MarkDirty();
            }

            public void NotifyDataSetChanged() => Changed();
            /// <summary>
            /// This and the other narrower notifications rebind every row just as
            /// NotifyDataSetChanged does, their positions are ignored apart from the insert check,
            /// and no change is animated.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemInserted(int position)
            {
                // A position outside the adapter's items breaks the next layout pass, as on a phone.
                var count = ItemCount;
                if ((position < 0 || position >= count) && _views.Count > 0)
                    StandIn.Device.Post(() => throw new Java.Lang.IndexOutOfBoundsException($"Inconsistency detected. Invalid item position {position} (item count {count})"));
                Changed();
            }
            public void NotifyItemRemoved(int position) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; }

            /// <summary>The row this holder shows, -1 while it shows none.</summary>
            public int AdapterPosition => Position;
            public int ItemViewType { get; internal set; }

            internal int Position { get; set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
    }

    /// <summary>Swipe (and drag) of a RecyclerView's rows, handed to a callback.</summary>
    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Down = 2;
        public const int Left = 4;
        public const int Right = 8;
        public const int Start = 16;
        public const int End = 32;
        public const int ActionStateSwipe = 1;

        public ItemTouchHelper(Callback callback)
        {
            SwipeCallback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        internal Callback SwipeCallback { get; }
        private RecyclerView _view;

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (_view != null && _view.TouchHelper == this) _view.TouchHelper = null;
            _view = recyclerView;
            if (recyclerView != null) recyclerView.TouchHelper = this;
        }

        /// <summary>A finished swipe: the row follows the finger off the screen, then OnSwiped and ClearView.</summary>
        internal void Swipe(RecyclerView view, RecyclerView.ViewHolder holder, int direction)
        {
            var canvas = new Canvas();
            var width = view.Width;
            foreach (var fraction in new[] { 0.25f, 0.5f, 1f })
            {
                var dx = (direction == Left ? -1 : 1) * width * fraction;
                SwipeCallback.OnChildDraw(canvas, view, holder, dx, 0, ActionStateSwipe, fraction < 1f);
                SwipeCallback.OnChildDrawOver(canvas, view, holder, dx, 0, ActionStateSwipe, fraction < 1f);
            }
            SwipeCallback.OnSwiped(holder, direction);
            SwipeCallback.ClearView(view, holder);
        }

        public abstract class Callback : Java.Lang.Object
        {
            protected Callback()
            {
            }

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
                // A frame that is not active snaps the row back to 0, so the last swipe frame
                // leaves it in place, unlike AndroidX, whose default sets the translation to dX
                // (and dY) either way.
                viewHolder.ItemView.TranslationX = isCurrentlyActive ? dX : 0;
            }

            public virtual void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }

            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                viewHolder.ItemView.TranslationX = 0;
            }

            public static int MakeMovementFlags(int dragFlags, int swipeFlags) =>
                (swipeFlags << 8) | (dragFlags << 16) | ((swipeFlags | dragFlags) << 0);

            /// <summary>The swipe directions of a row (from GetMovementFlags).</summary>
            internal int SwipeDirsOf(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
                (GetMovementFlags(recyclerView, viewHolder) >> 8) & 0xff;
        }

        public abstract class SimpleCallback : Callback
        {
            private readonly int _dragDirs;
            private readonly int _swipeDirs;

            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                _dragDirs = dragDirs;
                _swipeDirs = swipeDirs;
            }

            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => _swipeDirs;
            public virtual int GetDragDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => _dragDirs;

            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
                MakeMovementFlags(GetDragDirs(recyclerView, viewHolder), GetSwipeDirs(recyclerView, viewHolder));
        }
    }
}
