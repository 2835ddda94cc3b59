// Stand-in of the device: Android.Widget adapter views — ListView and Spinner, whose rows their adapter really builds.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A view whose children are the rows an adapter builds.</summary>
    public abstract class AdapterView : ViewGroup
    {
        /// <summary>
        /// Rows are built from the adapter on the device's main thread. An adapter change marks
        /// them dirty and posts one rebuild, which removes every old row and builds all rows again.
        /// A changed selection posts CheckSelection, which reports ItemSelected or NothingSelected
        /// only for spinners. Unlike Android's ListView, which builds only the rows on screen,
        /// every row exists as a child at once.
        /// </summary>
        private int _selected = -1;
        private int _notifiedSelection = -1;
        private bool _selectionCheckPosted;

        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        internal abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;
        public Java.Lang.Object SelectedItem => _selected >= 0 && _selected < Count ? RawAdapter.GetItem(_selected) : null;

        /// <summary>Selects a row; ItemSelected follows on the next layout when the selection changed.</summary>
        public virtual void SetSelection(int position, bool animate)
        {
            if (position < 0 || position >= Count) return;
            _selected = position;
            PostSelectionCheck();
        }

        private void PostSelectionCheck()
        {
            if (ItemSelectedFires && !_selectionCheckPosted)
            {
                _selectionCheckPosted = true;
                StandIn.Device.Post(CheckSelection);
            }
        }

        /// <summary>ItemSelected when the selection differs from the one last reported (Spinner); ListViews report nothing.</summary>
        internal virtual bool ItemSelectedFires => false;

        internal void CheckSelection()
        {
            _selectionCheckPosted = false;
            if (_selected == _notifiedSelection) return;
            _notifiedSelection = _selected;
            if (_selected >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, RowAt(_selected), _selected, RawAdapter?.GetItemId(_selected) ?? _selected));
            else NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
        }

        // ---- rows ----

        private bool _dirty;
        private bool _rebuildPosted;
        private View[] _rows = Array.Empty<View>();
        private DataObserver _observer;

        internal void AttachAdapter(IAdapter old, IAdapter adapter)
        {
            if (old != null && _observer != null) old.UnregisterDataSetObserver(_observer);
            _observer ??= new DataObserver(this);
            adapter?.RegisterDataSetObserver(_observer);
            _selected = adapter != null && adapter.Count > 0 && ItemSelectedFires ? 0 : -1;
            _notifiedSelection = -1;
            MarkDirty();
            if (ItemSelectedFires) PostSelectionCheck();
        }

        /// <summary>The adapter's data changed: the rows are built again on the main thread (as on the next layout pass).</summary>
        internal void MarkDirty()
        {
            lock (this)
            {
                _dirty = true;
                if (_rebuildPosted) return;
                _rebuildPosted = true;
            }
            StandIn.Device.Post(() => { lock (this) _rebuildPosted = false; FlushRows(); });
        }

        /// <summary>Builds the rows now if the data changed since they were built (main thread).</summary>
        internal void FlushRows()
        {
            lock (this)
            {
                if (!_dirty) return;
                _dirty = false;
            }
            var adapter = RawAdapter;
            var count = adapter?.Count ?? 0;
            var rows = new View[count];
            var old = _rows;
            foreach (var r in old) RemoveView(r);
            for (int i = 0; i < count; i++)
            {
                var row = BuildRow(adapter, i, null);
                if (row == null) throw new Java.Lang.IllegalStateException($"{adapter.GetType().Name}.GetView returned null for position {i}");
                if (row.Parent is ViewGroup p) p.RemoveView(row);
                rows[i] = row;
                // Rows go in through ViewGroup.AddView, which stays open to app code as well,
                // while Android's AdapterView throws UnsupportedOperationException from AddView
                // and RemoveView.
                AddView(row);
            }
            _rows = rows;
            if (_selected >= count) { _selected = count > 0 && ItemSelectedFires ? count - 1 : -1; PostSelectionCheck(); }
            if (_selected < 0 && count > 0 && ItemSelectedFires) { _selected = 0; PostSelectionCheck(); }
        }

        /// <summary>
        /// convertView is always null here, so an adapter never receives a recycled row as it does
        /// from Android's ListView.
        /// </summary>
        internal virtual View BuildRow(IAdapter adapter, int position, View convertView) => adapter.GetView(position, convertView, this);

        internal View[] Rows => _rows;

        internal View RowAt(int position)
        {
            var rows = _rows;
            return position >= 0 && position < rows.Length ? rows[position] : null;
        }

        // ---- device input ----

        /// <summary>A tap on row n (0-based): ItemClick with its position.</summary>
        internal void PerformItemClick(int position)
        {
            var row = RowAt(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, RawAdapter?.GetItemId(position) ?? position));
        }

        /// <summary>The user picks row n (0-based) of a spinner's list.</summary>
        internal void Pick(int position)
        {
            if (position < 0 || position >= Count) throw new ArgumentException($"no row {position + 1} (the list has {Count})");
            _selected = position;
            CheckSelection();
        }

        internal override IEnumerable<View> ShownChildren
        {
            get
            {
                FlushRows();
                return base.ShownChildren;
            }
        }

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            try
            {
                FlushRows();
            }
            catch (Exception e)
            {
                w.Line(depth, $"(rows failed: {e.GetType().Name}: {e.Message})");
                return;
            }
            var rows = _rows;
            if (rows.Length == 0)
            {
                w.Line(depth, "(no rows)");
                return;
            }
            for (int i = 0; i < rows.Length; i++) w.WriteRow(rows[i], i, depth, i == _selected && ItemSelectedFires);
        }

        private sealed class DataObserver : Android.Database.DataSetObserver
        {
            private readonly AdapterView _view;
            public DataObserver(AdapterView view) { _view = view; }
            public override void OnChanged() => _view.MarkDirty();
            public override void OnInvalidated() => _view.MarkDirty();
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
            public AdapterView Parent { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context)
        {
        }

        public bool StackFromBottom { get; set; }

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "stackFromBottom")
            {
                StackFromBottom = value == "true";
                return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }

    public class ListView : AbsListView
    {
        private IListAdapter _adapter;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                var old = _adapter;
                _adapter = value;
                AttachAdapter(old, value);
            }
        }

        internal override IAdapter RawAdapter => _adapter;
    }

    public abstract class AbsSpinner : AdapterView
    {
        private ISpinnerAdapter _adapter;

        protected AbsSpinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                var old = _adapter;
                _adapter = value;
                AttachAdapter(old, value);
            }
        }

        internal override IAdapter RawAdapter => _adapter;
        internal override bool ItemSelectedFires => true;
    }

    /// <summary>A drop-down list; the screen shows its entries, the selected one marked.</summary>
    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }
    }
}

namespace Android.Database
{
    /// <summary>Told when an adapter's data changes.</summary>
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }

        public virtual void OnInvalidated()
        {
        }
    }
}
