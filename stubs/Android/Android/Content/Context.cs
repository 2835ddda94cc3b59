// Stand-in of the device: Context and ContextWrapper, the app's handle on the device's storage,
// resources, activities and system services (the device services themselves are in Context.Services.cs).
using System;
using System.IO;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string TelephonyService = "phone";
        public const string WindowService = "window";
        public const string ActivityService = "activity";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => StandIn.Device.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        public virtual Android.Content.Res.Resources Resources => StandIn.Device.AppResources;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferencesFile.Get(name);
        public virtual bool DeleteSharedPreferences(string name) => SharedPreferencesFile.Delete(name);

        public virtual Java.IO.File FilesDir => Folder("files");
        public virtual Java.IO.File DataDir => Folder(string.Empty);
        public virtual Java.IO.File GetFileStreamPath(string name) => new Java.IO.File(Path.Combine(FilesDir.AbsolutePath, name));

        private static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(StandIn.Device.DataDir, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual string GetString(int resId) => Resources.GetString(resId);

        /// <summary>An intent for one of the app's activities brings it to the front; any other goes to another app (reported).</summary>
        public virtual void StartActivity(Intent intent) => StandIn.Device.StartActivity(this, intent);

        /// <summary>layout_inflater and input_method are the views' (A2); the device services come from GetDeviceService (A3).</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return Android.Views.LayoutInflater.From(this);
                case InputMethodService:
                    return StandIn.Device.InputMethodManager;
                default:
                    return GetDeviceService(name);
            }
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }

    /// <summary>A context that hands everything to the device (every context of the app shares one device).</summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }

        public Context BaseContext { get; }
    }
}
