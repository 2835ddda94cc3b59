// Stand-in of the device: AndroidX.Preference — preference screens built in code, shown by PreferenceFragmentCompat,
// their values persisted in the default shared preferences (&lt;package&gt;_preferences) as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace AndroidX.Preference
{
    public class Preference : Java.Lang.Object
    {
        private string _title, _summary;
        private Java.Lang.ICharSequence _summaryFormatted;

        public Preference(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Persistent { get; set; } = true;
        public Drawable Icon { get; set; }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => _title == null ? null : new Java.Lang.String(_title);
            set => _title = value?.ToString();
        }

        public string Summary
        {
            get => _summaryFormatted?.ToString() ?? _summary;
            set
            {
                _summary = value;
                _summaryFormatted = null;
            }
        }

        public Java.Lang.ICharSequence SummaryFormatted
        {
            get => _summaryFormatted ?? (_summary == null ? null : new Java.Lang.String(_summary));
            set
            {
                _summaryFormatted = value;
                _summary = value?.ToString();
            }
        }

        /// <summary>The value used when nothing is stored under the key yet.</summary>
        internal Java.Lang.Object DefaultValue { get; private set; }
        public void SetDefaultValue(Java.Lang.Object defaultValue) => DefaultValue = defaultValue;

        public PreferenceManager PreferenceManager { get; private set; }
        public PreferenceGroup Parent { get; internal set; }

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        /// <summary>Added to a screen: takes the stored value for its key, else the default value (which is then stored).</summary>
        internal virtual void OnAttached(PreferenceManager manager)
        {
            PreferenceManager = manager;
            if (ShouldPersist && manager.SharedPreferences.Contains(Key)) LoadPersisted();
            else if (DefaultValue != null) SetInitialFromDefault(DefaultValue);
        }

        internal virtual void LoadPersisted()
        {
        }

        internal virtual void SetInitialFromDefault(Java.Lang.Object value)
        {
        }

        internal bool ShouldPersist => PreferenceManager != null && Persistent && !string.IsNullOrEmpty(Key);

        internal void Persist(Action<ISharedPreferencesEditor> write)
        {
            if (!ShouldPersist) return;
            var editor = PreferenceManager.SharedPreferences.Edit();
            write(editor);
            editor.Apply();
        }

        /// <summary>Asks the change listener; true when the new value is to be kept.</summary>
        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            var handlers = PreferenceChange;
            if (handlers == null) return true;
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            handlers(this, args);
            return args.Handled;
        }

        /// <summary>The user taps the preference.</summary>
        internal virtual void PerformClick()
        {
            // This runs even while the preference is disabled, unlike AndroidX, which ignores
            // clicks on a disabled preference.
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
        }

        // ---- the screen ----

        internal virtual string ScreenLine()
        {
            var parts = new List<string> { GetType().Name };
            if (Key != null) parts.Add(Key);
            if (_title != null) parts.Add("\"" + _title + "\"");
            var summary = _summaryFormatted is Android.Text.SpannableString s ? s.ScreenText : Summary;
            if (!string.IsNullOrEmpty(summary)) parts.Add("— \"" + summary + "\"");
            var marks = new List<string>();
            ScreenMarks(marks);
            if (!Enabled) marks.Add("disabled");
            if (Icon?.ScreenName != null) marks.Add("icon " + Icon.ScreenName);
            parts.AddRange(marks.Select(m => "[" + m + "]"));
            return string.Join(" ", parts);
        }

        internal virtual void ScreenMarks(List<string> marks)
        {
        }

        public override string ToString() => _title ?? Key ?? GetType().Name;

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
    }

    public abstract class PreferenceGroup : Preference
    {
        private readonly List<Preference> _children = new List<Preference>();

        protected PreferenceGroup(Context context) : base(context)
        {
        }

        internal Preference[] Children
        {
            get { lock (_children) return _children.ToArray(); }
        }

        public bool AddPreference(Preference preference)
        {
            if (preference == null) return false;
            lock (_children)
            {
                if (_children.Contains(preference)) return true;
                _children.Add(preference);
            }
            preference.Parent = this;
            if (PreferenceManager != null) preference.OnAttached(PreferenceManager);
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            bool removed;
            lock (_children) removed = _children.Remove(preference);
            if (removed) preference.Parent = null;
            else foreach (var g in Children.OfType<PreferenceGroup>()) if (g.RemovePreference(preference)) return true;
            return removed;
        }

        /// <summary>The preference with this key in the group or its subgroups (null if none).</summary>
        public Preference FindPreference(string key)
        {
            // A null key gives null in this stub, unlike AndroidX, which throws
            // IllegalArgumentException.
            if (key == null) return null;
            if (Key == key) return this;
            foreach (var p in Children)
            {
                if (p.Key == key) return p;
                if (p is PreferenceGroup g && g.FindPreference(key) is Preference found) return found;
            }
            return null;
        }

        internal override void OnAttached(PreferenceManager manager)
        {
            base.OnAttached(manager);
            foreach (var p in Children) p.OnAttached(manager);
        }
    }

    public sealed class PreferenceScreen : PreferenceGroup
    {
        internal PreferenceScreen(Context context, PreferenceManager manager) : base(context)
        {
            OnAttached(manager);
        }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context)
        {
        }

        internal override void PerformClick()
        {
        }
    }

    /// <summary>A preference that is on or off (stored as a boolean).</summary>
    public abstract class TwoStatePreference : Preference
    {
        private bool _checked;

        protected TwoStatePreference(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                Persist(e => e.PutBoolean(Key, value));
            }
        }

        internal override void LoadPersisted() => _checked = PreferenceManager.SharedPreferences.GetBoolean(Key, _checked);
        internal override void SetInitialFromDefault(Java.Lang.Object value) => Checked = (bool)value;

        /// <summary>A tap flips the value if the change listener accepts it.</summary>
        internal override void PerformClick()
        {
            // The click listener runs before the value flips here, whereas AndroidX flips the
            // value in onClick first and calls the click listener after it.
            base.PerformClick();
            var newValue = !_checked;
            if (CallChangeListener(newValue)) Checked = newValue;
        }

        internal override void ScreenMarks(List<string> marks) => marks.Add(_checked ? "on" : "off");
    }

    public class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context) : base(context)
        {
        }
    }

    public abstract class DialogPreference : Preference
    {
        protected DialogPreference(Context context) : base(context)
        {
        }

        public string DialogTitle { get; set; }
    }

    /// <summary>One value out of a list of entries (stored as the entry's value string).</summary>
    public class ListPreference : DialogPreference
    {
        private string[] _entries = Array.Empty<string>();
        private string[] _entryValues = Array.Empty<string>();
        private string _value;

        public ListPreference(Context context) : base(context)
        {
        }

        public void SetEntries(string[] entries) => _entries = entries ?? Array.Empty<string>();
        public void SetEntryValues(string[] entryValues) => _entryValues = entryValues ?? Array.Empty<string>();

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                Persist(e => e.PutString(Key, value));
            }
        }

        public void SetValueIndex(int index)
        {
            // An index outside the entry values is silently ignored here, unlike AndroidX, where
            // the array access throws.
            if (index >= 0 && index < _entryValues.Length) Value = _entryValues[index];
        }

        public int FindIndexOfValue(string value) => Array.IndexOf(_entryValues, value);

        internal override void LoadPersisted() => _value = PreferenceManager.SharedPreferences.GetString(Key, _value);
        internal override void SetInitialFromDefault(Java.Lang.Object value) => Value = value?.ToString();

        /// <summary>The user picks entry n (0-based) from the list's dialog.</summary>
        internal void Pick(int index)
        {
            if (index < 0 || index >= _entryValues.Length) throw new ArgumentException($"no entry {index + 1} (the list has {_entryValues.Length})");
            var newValue = _entryValues[index];
            if (CallChangeListener(new Java.Lang.String(newValue))) Value = newValue;
        }

        internal override void ScreenMarks(List<string> marks)
        {
            var index = FindIndexOfValue(_value);
            var list = _entries.Select((e, i) => $"{i + 1} {e}" + (i == index ? " *" : ""));
            marks.Add("entries: " + string.Join(", ", list));
        }
    }

    /// <summary>Makes preference screens and holds the default shared preferences they store into.</summary>
    public class PreferenceManager : Java.Lang.Object
    {
        internal PreferenceManager(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ISharedPreferences SharedPreferences => GetDefaultSharedPreferences(Context);

        public PreferenceScreen CreatePreferenceScreen(Context context) => new PreferenceScreen(context, this);

        /// <summary>
        /// The context is ignored, so every context gets the same store.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => StandIn.Device.DefaultPreferences;
    }

    /// <summary>A fragment showing a preference screen (built by the app in OnCreatePreferences).</summary>
    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        private PreferenceScreen _screen;
        private PreferenceListView _list;

        protected PreferenceFragmentCompat()
        {
        }

        public PreferenceManager PreferenceManager { get; private set; }

        public PreferenceScreen PreferenceScreen
        {
            get => _screen;
            set
            {
                _screen = value;
                if (_list != null) _list.Screen = value;
            }
        }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        /// <summary>Makes the preference manager and lets the app build its screen.</summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceManager = new PreferenceManager(RequireContext());
            OnCreatePreferences(savedInstanceState, Arguments?.GetString("androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT"));
        }

        /// <summary>The list of the screen's preferences.</summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _list = new PreferenceListView(RequireContext()) { Screen = _screen };
            return _list;
        }

        public override void OnDestroyView()
        {
            _list = null;
            base.OnDestroyView();
        }
    }

    /// <summary>The view of a preference fragment: prints its preferences; taps and picks reach them by key.</summary>
    internal sealed class PreferenceListView : Android.Widget.FrameLayout
    {
        public PreferenceListView(Context context) : base(context)
        {
        }

        public PreferenceScreen Screen { get; set; }

        /// <summary>The shown preference with this key.</summary>
        internal Preference FindShown(string key)
        {
            IEnumerable<Preference> Walk(PreferenceGroup g)
            {
                foreach (var p in g.Children.Where(p => p.Visible))
                {
                    yield return p;
                    if (p is PreferenceGroup sub) foreach (var q in Walk(sub)) yield return q;
                }
            }
            return Screen == null ? null : Walk(Screen).FirstOrDefault(p => p.Key == key);
        }

        internal override void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
            void Write(PreferenceGroup g, int d)
            {
                foreach (var p in g.Children.Where(p => p.Visible))
                {
                    w.Line(d, p.ScreenLine());
                    if (p is PreferenceGroup sub) Write(sub, d + 1);
                }
            }
            if (Screen == null) w.Line(depth, "(no preferences)");
            else Write(Screen, depth);
        }
    }
}
