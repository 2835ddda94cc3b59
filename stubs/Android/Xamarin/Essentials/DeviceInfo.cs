// Stand-in of the library Xamarin.Essentials: DeviceInfo (the phone's make, model and Android version).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Reads make, model and release straight from Android.OS.Build, and parses the release into a
    /// Version: a bare major such as "11" becomes 11.0, and text that can't be parsed gives 0.0.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => global::Android.OS.Build.Manufacturer;
        public static string Model => global::Android.OS.Build.Model;
        public static string VersionString => global::Android.OS.Build.VERSION.Release;

        public static Version Version
        {
            get
            {
                var text = VersionString ?? "";
                if (!text.Contains('.'))
                    text += ".0";
                return Version.TryParse(text, out var version) ? version : new Version(0, 0);
            }
        }
    }
}
