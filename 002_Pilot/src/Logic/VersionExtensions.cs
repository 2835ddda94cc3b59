/*
 * Reads this app's version name and version code from its Android package info.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Pilot.Logic
{
    public static class VersionExtensions
    {
        public static string GetVersionName()
        {
            var packageInfo = GetPackageInfo();
            return packageInfo.VersionName;
        }

        public static long GetVersionCode()
        {
            var packageInfo = GetPackageInfo();
            return packageInfo.VersionCode;
        }

        private static PackageInfo GetPackageInfo()
        {
            var packageName = Application.Context.ApplicationContext.PackageName;

            // Android 13 (Tiramisu) and later need the PackageInfoFlags overload, while older
            // versions take plain integer flags. Both overloads request no extra package data.
            return Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu
                    ? Application.Context.ApplicationContext.PackageManager.GetPackageInfo(packageName, PackageManager.PackageInfoFlags.Of(0))
                    : Application.Context.ApplicationContext.PackageManager.GetPackageInfo(packageName, 0);
        }
    }
}
