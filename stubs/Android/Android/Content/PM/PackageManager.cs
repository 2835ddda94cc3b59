// Stand-in of the device: the package manager (the app's version from its Properties/AndroidManifest.xml)
// and permission results.
using System;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        None = 0,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        private PackageManager() { }

        /// <summary>The app's package only; another name is not installed on this phone.</summary>
        public virtual PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (long)flags);
        public virtual PackageInfo GetPackageInfo(string packageName, PackageManager.PackageInfoFlags flags) => GetPackageInfo(packageName, flags.Value);

        /// <summary>
        /// flags are ignored, so the result never carries the extra data they ask for on Android,
        /// and only the manifest's package is found, whereas Android returns any installed package.
        /// </summary>
        private static PackageInfo GetPackageInfo(string packageName, long flags)
        {
            var manifest = StandIn.Device.Manifest;
            if (packageName != manifest.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo(manifest.Package, manifest.VersionCode, manifest.VersionName);
        }

        /// <summary>Flags for the API 33 overloads.</summary>
        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            private PackageInfoFlags(long value) { Value = value; }
            internal long Value { get; }
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags(value);
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, long versionCode, string versionName)
        {
            PackageName = packageName;
            LongVersionCode = versionCode;
            VersionName = versionName;
        }

        public string PackageName { get; }
        public string VersionName { get; }
        [Obsolete("deprecated")]
        public int VersionCode => (int)LongVersionCode;
        public long LongVersionCode { get; }
    }
}
