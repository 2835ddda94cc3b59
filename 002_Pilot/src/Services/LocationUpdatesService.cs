/*
 * Relays GPS fixes and ride picks to the home screen as local broadcasts inside the app. A bound
 * client gets this instance through the binder and must call RequestLocationUpdates before any
 * fixes arrive. Each fix is then rebroadcast under ActionLocationBroadcast, with the Location in
 * ExtraLocation. OnDestroy unregisters the listener that RequestLocationUpdates set up.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidX.LocalBroadcastManager.Content;

namespace Pilot.Services
{
    /// <summary>
    /// Bound by the home screen for GPS fixes, which it hands on as local broadcasts; started by
    /// the floating ride card to bring the app forward with the ride the driver picked.
    /// </summary>
    [Service]
    public class LocationUpdatesService : Service, ILocationListener
    {
        /// <summary>
        /// Every action and extra name shares this prefix, so senders and receivers must use these
        /// constants for the names to match.
        /// </summary>
        private const string PackagePrefix = "ro.lannomex.evnolio.pilot";
        public const string ActionLocationBroadcast = PackagePrefix + ".broadcast";
        public const string ExtraLocation = PackagePrefix + ".location";
        public const string ActionBidRideBroadcast = PackagePrefix + ".broadcast_bid_ride";
        public const string ExtraBidRide = PackagePrefix + ".bid_ride";
        public const string ExtraBidParticipate = PackagePrefix + ".bid_participate";

        private LocationManager _locationManager;

        public override IBinder OnBind(Intent intent) => new LocationUpdatesServiceBinder(this);

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // A null intent, or a missing or whitespace-only ride extra, sends nothing and brings
            // no activity forward.
            var identifier = intent?.GetStringExtra(ExtraBidRide);
            if (!string.IsNullOrWhiteSpace(identifier))
            {
                // The app comes to the front first; the home screen then bids on or expands the
                // ride when the broadcast reaches it.
                StartActivity(new Intent(this, typeof(MainActivity)).AddFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront));
                var broadcast = new Intent(ActionBidRideBroadcast);
                broadcast.PutExtra(ExtraBidRide, identifier);
                // The participate flag defaults to false when the starting intent omits it.
                broadcast.PutExtra(ExtraBidParticipate, intent.GetBooleanExtra(ExtraBidParticipate, false));
                LocalBroadcastManager.GetInstance(this).SendBroadcast(broadcast);
            }

            // NotSticky tells Android not to recreate the service just to redeliver a start after
            // its process is killed.
            return StartCommandResult.NotSticky;
        }

        public void RequestLocationUpdates()
        {
            // The manager is looked up once and kept. If the lookup yields null, no updates are
            // requested and the next call tries again.
            _locationManager ??= GetSystemService(LocationService) as LocationManager;
            // Asks for GPS fixes at most every 1000 ms with no minimum distance (0 m), and each
            // fix calls OnLocationChanged on this service.
            _locationManager?.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 0, this);
        }

        public void OnLocationChanged(Location location)
        {
            var intent = new Intent(ActionLocationBroadcast);
            intent.PutExtra(ExtraLocation, location);
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        public override void OnDestroy()
        {
            // Stays null if RequestLocationUpdates never ran, so there is nothing to remove.
            _locationManager?.RemoveUpdates(this);
            base.OnDestroy();
        }
    }

    public class LocationUpdatesServiceBinder : Binder
    {
        private readonly LocationUpdatesService _service;

        public LocationUpdatesServiceBinder(LocationUpdatesService service)
        {
            _service = service;
        }

        /// <summary>
        /// Gives the bound client the running service so it can call RequestLocationUpdates on it.
        /// </summary>
        public LocationUpdatesService GetLocationUpdatesService() => _service;
    }
}
