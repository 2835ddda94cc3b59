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

        public bool IsEmpty => Values.Count == 0;

        public void PutInt(string key, int value) => Values[key] = value;

        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public short GetShort(string key, short defaultValue) => Values.TryGetValue(key, out var v) && v is short s ? s : defaultValue;
        public bool GetBoolean(string key, bool defaultValue) => Values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public Java.Lang.Object GetParcelable(string key) => Values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public IParcelable[] GetParcelableArray(string key) => Values.TryGetValue(key, out var v) ? v as IParcelable[] : null;

        /// <summary>Readable form for the device output: {key=value, …}.</summary>
        public override string ToString() =>
            "{" + string.Join(", ", Values.Select(kv => kv.Key + "=" + Format(kv.Value))) + "}";

        /// <summary>
        /// Formats each value for ToString, which prints {key=value, …} without the "Bundle[" and
        /// "]" that Android's Bundle.toString puts around the map.
        /// </summary>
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
