// Stand-in of the library Google Play services base (Android.Gms.Common): whether Play services are on the device.
namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        private GoogleApiAvailability()
        {
        }

        /// <summary>Success when the device has Play services, else ServiceMissing.</summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) =>
            StandIn.Device.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }

    public sealed class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;

        private ConnectionResult()
        {
        }
    }
}
