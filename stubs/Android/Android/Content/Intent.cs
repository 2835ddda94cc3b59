// Stand-in of the device: intents and component names, the messages between the app's components
// and to other apps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Bundle _extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type)
        {
            // A null context falls back to the device's package name, and the class name is the
            // .NET full name; Android's Intent(Context, Class) needs a context, and
            // Xamarin.Android names the generated Java class.
            Component = new ComponentName(packageContext?.PackageName ?? StandIn.Device.PackageName, type.FullName);
            ComponentType = type;
        }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Component = other.Component; ComponentType = other.ComponentType;
            Package = other.Package; Flags = other.Flags; Type = other.Type;
            foreach (var kv in other._extras.Values) _extras.Values[kv.Key] = kv.Value;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ComponentName Component { get; set; }
        /// <summary>The app class named by an explicit intent.</summary>
        internal Type ComponentType { get; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; set; }

        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        private Intent Put(string name, object value) { _extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, short value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, float value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);

        public string GetStringExtra(string name) => _extras.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);
        public short GetShortExtra(string name, short defaultValue) => _extras.GetShort(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.GetParcelable(name);
        public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz)
        {
            var value = _extras.GetParcelable(name);
            return value != null && clazz != null && !clazz.Type.IsInstanceOfType(value) ? null : value;
        }
        public IParcelable[] GetParcelableArrayExtra(string name) => _extras.GetParcelableArray(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            // The title extra is stored even when it is null; Android's createChooser leaves
            // EXTRA_TITLE out for a null title.
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>As the device output prints it: action, data, then the package, component and extras.</summary>
        public override string ToString()
        {
            // Android's Intent.toString instead gives "Intent { act=… dat=… cmp=… }" with keyed
            // fields, and it shows no extras' values.
            var parts = new List<string>();
            if (Action != null) parts.Add(Action);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            if (Package != null) parts.Add("package=" + Package);
            if (Component != null) parts.Add("component=" + Component.ClassName);
            if (!_extras.IsEmpty)
                parts.Add("{" + string.Join(", ", _extras.Values.Select(kv => kv.Key + "=" + FormatExtra(kv.Value))) + "}");
            return string.Join(" ", parts);
        }

        private static string FormatExtra(object value) => value switch
        {
            Intent i => "Intent(" + i + ")",
            IEnumerable<IParcelable> many => "[" + string.Join(", ", many.Select(FormatExtra)) + "]",
            _ => Bundle.Format(value),
        };
    }

    [Flags]
    public enum ActivityFlags
    {
        None = 0,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public ComponentName(Context context, Type type) : this(context?.PackageName, type.FullName) { }
        public string PackageName { get; }
        public string ClassName { get; }
        public string FlattenToString() => PackageName + "/" + ClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
    }
}
