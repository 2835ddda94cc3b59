// Stand-in of the device: shared preferences, persisted as one JSON file per name under
// StandIn.Device.DataDir/shared_prefs (written on Commit/Apply).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Android.Content
{
    public interface ISharedPreferences : Java.Lang.IJavaObject
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Java.Lang.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>One preferences file: values kept in memory, written whole on each commit.</summary>
    internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesFile> Open = new Dictionary<string, SharedPreferencesFile>();
        private readonly object _lock = new object();
        private Dictionary<string, object> _values;
        private readonly string _name;

        private SharedPreferencesFile(string name)
        {
            _name = name;
            _values = Load(PathOf(name));
        }

        /// <summary>The one instance per name, as on a phone.</summary>
        internal static SharedPreferencesFile Get(string name)
        {
            name ??= "null";
            lock (Open)
            {
                if (!Open.TryGetValue(name, out var prefs))
                {
                    prefs = new SharedPreferencesFile(name);
                    Open[name] = prefs;
                }
                return prefs;
            }
        }

        internal static bool Delete(string name)
        {
            lock (Open)
            {
                if (Open.TryGetValue(name, out var prefs))
                {
                    lock (prefs._lock) prefs._values = new Dictionary<string, object>();
                    Open.Remove(name);
                }
                var path = PathOf(name);
                if (!File.Exists(path)) return false;
                File.Delete(path);
                return true;
            }
        }

        internal static string Folder => Path.Combine(StandIn.Device.DataDir ?? Path.Combine(Path.GetTempPath(), "pilot-device"), "shared_prefs");
        private static string PathOf(string name) => Path.Combine(Folder, name + ".json");

        public IDictionary<string, object> All { get { lock (_lock) return new Dictionary<string, object>(_values); } }
        public bool Contains(string key) { lock (_lock) return _values.ContainsKey(key); }
        /// <summary>
        /// A stored number or bool comes back as its invariant-culture text in this stub, whereas
        /// Android's getString throws ClassCastException when the stored value is not a string.
        /// </summary>
        public string GetString(string key, string defValue) { lock (_lock) return _values.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : defValue; }
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue, v => v is string s ? bool.Parse(s) : Convert.ToBoolean(v, CultureInfo.InvariantCulture));
        public int GetInt(string key, int defValue) => Read(key, defValue, v => Convert.ToInt32(v, CultureInfo.InvariantCulture));
        public long GetLong(string key, long defValue) => Read(key, defValue, v => Convert.ToInt64(v, CultureInfo.InvariantCulture));
        public float GetFloat(string key, float defValue) => Read(key, defValue, v => Convert.ToSingle(v, CultureInfo.InvariantCulture));
        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>
        /// The stored value is converted to the type asked for here, so an int read with GetLong or
        /// GetFloat, or the string "5" read with GetInt, gives a number; Android's getters throw
        /// ClassCastException whenever the stored type differs from the one asked for.
        /// </summary>
        private T Read<T>(string key, T defValue, Func<object, T> convert)
        {
            lock (_lock)
            {
                if (!_values.TryGetValue(key, out var v) || v is null) return defValue;
                try { return convert(v); }
                catch (FormatException) { throw new Java.Lang.Exception($"java.lang.ClassCastException: {key} is not a {typeof(T).Name}"); }
                catch (InvalidCastException) { throw new Java.Lang.Exception($"java.lang.ClassCastException: {key} is not a {typeof(T).Name}"); }
            }
        }

        private void Apply(Dictionary<string, object> changes, HashSet<string> removed, bool clear)
        {
            string json;
            lock (_lock)
            {
                if (clear) _values.Clear();
                foreach (var key in removed) _values.Remove(key);
                foreach (var kv in changes)
                {
                    if (kv.Value is null) _values.Remove(kv.Key);
                    else _values[kv.Key] = kv.Value;
                }
                json = Serialize(_values);
            }
            lock (Open)
            {
                Directory.CreateDirectory(Folder);
                var path = PathOf(_name);
                File.WriteAllText(path + ".tmp", json);
                File.Move(path + ".tmp", path, true);
            }
        }

        // File format: { "key": { "string": "value" } }, the type kept as on a phone.
        private static string Serialize(Dictionary<string, object> values)
        {
            var root = new JsonObject();
            foreach (var kv in values.OrderBy(kv => kv.Key, StringComparer.Ordinal))
            {
                JsonNode node = kv.Value switch
                {
                    string s => new JsonObject { ["string"] = s },
                    bool b => new JsonObject { ["boolean"] = b },
                    int i => new JsonObject { ["int"] = i },
                    long l => new JsonObject { ["long"] = l },
                    float f => new JsonObject { ["float"] = f },
                    _ => new JsonObject { ["string"] = Convert.ToString(kv.Value, CultureInfo.InvariantCulture) },
                };
                root[kv.Key] = node;
            }
            return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        private static Dictionary<string, object> Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            try
            {
                var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
                foreach (var kv in root)
                {
                    if (kv.Value is not JsonObject typed || typed.Count != 1) continue;
                    var (type, value) = (typed.First().Key, typed.First().Value);
                    values[kv.Key] = type switch
                    {
                        "boolean" => value.GetValue<bool>(),
                        "int" => value.GetValue<int>(),
                        "long" => value.GetValue<long>(),
                        "float" => value.GetValue<float>(),
                        _ => value?.GetValue<string>(),
                    };
                }
            }
            catch (JsonException)
            {
                // an unreadable file reads as empty, as a phone would after a corrupted write
            }
            return values;
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile _file;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private readonly HashSet<string> _removed = new HashSet<string>();
            private bool _clear;

            public Editor(SharedPreferencesFile file) { _file = file; }

            private ISharedPreferencesEditor Put(string key, object value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { _removed.Add(key); _changes.Remove(key); return this; }
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            /// <summary>
            /// Commit returns true here, and a failed file write throws out of it, where Android's
            /// commit returns false instead.
            /// </summary>
            public bool Commit() { _file.Apply(_changes, _removed, _clear); return true; }
            /// <summary>
            /// Apply writes the file before it returns in this stub, where Android updates memory
            /// at once and writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
