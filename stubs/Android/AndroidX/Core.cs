// Stand-in of the device: AndroidX.Core helpers for activities, contexts and packages (runtime permissions, version code).
namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Shows the phone's permission request (answered by the user: StandIn.Device.AnswerPermissions); all granted already answers at once.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
            => StandIn.Device.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
            => StandIn.Device.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace AndroidX.Core.Content.PM
{
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(Android.Content.PM.PackageInfo info) => info.LongVersionCode;
    }
}
