// Stand-in of the device: Android.Manifest, the names of the permissions the app asks for.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string Internet = "android.permission.INTERNET";
        }
    }
}
