// Stand-in of the device: Android.Provider.Settings (the device settings the app reads).
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        /// <summary>Whether the user let the app draw over other apps (the device's setting).</summary>
        public static bool CanDrawOverlays(Context context) => StandIn.Device.OverlayAllowed;
    }
}
