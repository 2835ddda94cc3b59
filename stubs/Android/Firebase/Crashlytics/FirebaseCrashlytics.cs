// Stand-in of the library Firebase.Crashlytics: writes what it receives to the device log instead of sending it.
namespace Firebase.Crashlytics
{
    public sealed class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        private FirebaseCrashlytics()
        {
        }

        public void RecordException(Java.Lang.Throwable throwable) =>
            StandIn.Device.Report("log", $"Crashlytics: {throwable?.Original.GetType().Name}: {throwable?.Original.Message}");

        public void SetUserId(string identifier) =>
            StandIn.Device.Report("log", "Crashlytics: user " + identifier);
    }
}
