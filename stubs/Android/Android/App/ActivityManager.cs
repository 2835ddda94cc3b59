// Stand-in of the device: Android.App.ActivityManager (how important the app's process is to the device).
namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        internal static readonly ActivityManager Device = new ActivityManager();

        private ActivityManager()
        {
        }

        /// <summary>
        /// Foreground while an activity of the app is on screen; otherwise Service while one of its
        /// services runs, else Cached.
        /// </summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Importance = StandIn.Device.ForegroundActivity != null ? Importance.Foreground
                : ServiceManager.AnyRunning ? Importance.Service
                : Importance.Cached;
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public RunningAppProcessInfo()
            {
            }

            public Importance Importance { get; set; }
        }
    }

    public enum Importance
    {
        Foreground = 100,
        Service = 300,
        Cached = 400,
    }
}
