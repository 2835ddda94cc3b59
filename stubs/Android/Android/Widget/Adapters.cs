// Stand-in of the device: Android.Widget adapters — BaseAdapter, BaseAdapter<T> and ArrayAdapter<T>, which build the rows of lists and spinners.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : Java.Lang.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        protected BaseAdapter()
        {
        }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool IsEmpty => Count == 0;

        public virtual void RegisterDataSetObserver(DataSetObserver observer)
        {
            // Duplicates and nulls are accepted here, whereas Android's DataSetObservable throws
            // for a null or already registered observer.
            lock (_observers) _observers.Add(observer);
        }

        public virtual void UnregisterDataSetObserver(DataSetObserver observer)
        {
            // Removing an observer that was never registered does nothing here, whereas Android
            // throws IllegalStateException.
            lock (_observers) _observers.Remove(observer);
        }

        /// <summary>The data changed: every list showing this adapter builds its rows again.</summary>
        public virtual void NotifyDataSetChanged()
        {
            DataSetObserver[] observers;
            lock (_observers) observers = _observers.ToArray();
            foreach (var o in observers) o.OnChanged();
        }

        /// <summary>A .NET value as the Java object the bindings hand out (strings and numbers wrapped).</summary>
        internal static Java.Lang.Object Wrap(object value)
        {
            switch (value)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return new Java.Lang.String(s);
                default: return new Java.Lang.Object(value);
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter()
        {
        }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => Wrap(this[position]);
    }

    /// <summary>Rows from a list of items: each row is the item layout (a TextView, or one holding text1) showing the item's ToString().</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly List<T> _items;
        private int _dropDownResource;

        public ArrayAdapter(Context context, int resource, IList<T> objects)
        {
            _context = context;
            _resource = resource;
            _dropDownResource = resource;
            _items = new List<T>(objects ?? Array.Empty<T>());
        }

        public override int Count => _items.Count;
        public override T this[int position] => _items[position];
        public override long GetItemId(int position) => position;

        public void Add(T item)
        {
            _items.Add(item);
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _items.Clear();
            NotifyDataSetChanged();
        }

        public void SetDropDownViewResource(int resource) => _dropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => Row(_resource, position, convertView, parent);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Row(_dropDownResource, position, convertView, parent);

        private View Row(int resource, int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(resource, parent, false);
            // A layout that is not a TextView is searched for text1 here, whereas Android's
            // ArrayAdapter, built with this constructor, requires the inflated root itself to be a
            // TextView.
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            if (text == null)
                throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            var item = _items[position];
            // A null item shows empty text here, whereas Android calls toString on it and fails.
            text.Text = item is Java.Lang.ICharSequence cs ? cs.ToString() : item?.ToString();
            return view;
        }
    }
}
