// Stand-in of the device: Bundle, keyed values passed with intents and saved state.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public interface IParcelable : Java.Lang.IJavaObject
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }

        public int Size() => Values.Count;
        public bool IsEmpty => Values.Count == 0;
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public ICollection<string> KeySet() => Values.Keys.ToList();
        public void Remove(string key) => Values.Remove(key);
        public void Clear() => Values.Clear();
        public Java.Lang.Object Get(string key) => Values.TryGetValue(key, out var v) ? Wrap(v) : null;

        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public void PutShort(string key, short value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public void PutFloat(string key, float value) => Values[key] = value;
        public void PutDouble(string key, double value) => Values[key] = value;
        public void PutString(string key, string value) => Values[key] = value;
        public void PutBundle(string key, Bundle value) => Values[key] = value;
        public void PutParcelable(string key, IParcelable value) => Values[key] = value;
        public void PutParcelableArray(string key, IParcelable[] value) => Values[key] = value;

        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public long GetLong(string key) => GetLong(key, 0);
        public long GetLong(string key, long defaultValue) => Values.TryGetValue(key, out var v) && v is long l ? l : defaultValue;
        public short GetShort(string key) => GetShort(key, 0);
        public short GetShort(string key, short defaultValue) => Values.TryGetValue(key, out var v) && v is short s ? s : defaultValue;
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public float GetFloat(string key) => GetFloat(key, 0);
        public float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public double GetDouble(string key) => GetDouble(key, 0);
        public double GetDouble(string key, double defaultValue) => Values.TryGetValue(key, out var v) && v is double d ? d : defaultValue;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public Bundle GetBundle(string key) => Values.TryGetValue(key, out var v) ? v as Bundle : null;
        public Java.Lang.Object GetParcelable(string key) => Values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public IParcelable[] GetParcelableArray(string key) => Values.TryGetValue(key, out var v) ? v as IParcelable[] : null;

        private static Java.Lang.Object Wrap(object v) => v switch
        {
            null => null,
            Java.Lang.Object o => o,
            bool b => b,
            string s => s,
            int i => i,
            long l => l,
            float f => f,
            double d => d,
            short s => (int)s,
            _ => null,
        };

        /// <summary>Readable form for the device output: {key=value, …}.</summary>
        public override string ToString() =>
            "{" + string.Join(", ", Values.Select(kv => kv.Key + "=" + Format(kv.Value))) + "}";

        internal static string Format(object value) => value switch
        {
            null => "null",
            string s => s,
            bool b => b ? "true" : "false",
            System.Collections.IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]",
            System.IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }
}
