// Stand-in of the device: Android.Locations.LocationManager and ILocationListener (the phone's GPS, driven by the device's location input).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Locations
{
    public interface ILocationListener : Java.Lang.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider) { }
        void OnProviderEnabled(string provider) { }
        void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras) { }
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    /// <summary>
    /// The device's location service. Each fix the device is given (Device.SetLocation) reaches
    /// every listener (gps or passive) on the main thread while GPS is on — the GPS is the device's only
    /// source of positions; a new listener gets the current position at once.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string PassiveProvider = "passive";

        /// <summary>Horizontal accuracy of the stand-in's GPS fixes, in metres.</summary>
        internal const float FixAccuracy = 5f;

        private static LocationManager _device;
        private readonly List<(string Provider, ILocationListener Listener)> _requests = new List<(string, ILocationListener)>();

        internal static LocationManager Device
        {
            get
            {
                if (_device == null)
                {
                    var created = new LocationManager();
                    if (System.Threading.Interlocked.CompareExchange(ref _device, created, null) == null)
                    {
                        StandIn.Device.LocationChanged += created.OnDeviceFix;
                        StandIn.Device.GpsChanged += created.OnDeviceGps;
                    }
                }
                return _device;
            }
        }

        private LocationManager()
        {
        }

        public bool IsProviderEnabled(string provider) => provider switch
        {
            GpsProvider => StandIn.Device.GpsOn,
            PassiveProvider => true,
            _ => false,
        };

        /// <summary>
        /// Registers the listener for fixes of the provider (gps or passive). Every fix is delivered;
        /// the device's fixes are few and deliberate, so minTime and minDistance filter nothing.
        /// Needs the location permission.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            if (listener == null)
                throw new ArgumentNullException(nameof(listener));
            if (provider != GpsProvider && provider != PassiveProvider)
                throw new Java.Lang.IllegalArgumentException("provider doesn't exist: " + provider);
            if (!StandIn.Device.IsGranted("android.permission.ACCESS_FINE_LOCATION") && !StandIn.Device.IsGranted("android.permission.ACCESS_COARSE_LOCATION"))
                throw new Java.Lang.SecurityException($"\"{provider}\" location provider requires ACCESS_FINE_LOCATION or ACCESS_COARSE_LOCATION permission.");
            lock (_requests)
            {
                _requests.RemoveAll(r => r.Listener == listener);
                _requests.Add((provider, listener));
            }
            // A phone with a position hands the new listener a fix right away.
            Deliver(CurrentFix(), (provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_requests)
                _requests.RemoveAll(r => r.Listener == listener);
        }

        /// <summary>The device's position as a GPS fix (accuracy, no speed: the device's input is a position only); null before the first.</summary>
        private static Location CurrentFix()
        {
            var position = StandIn.Device.Location;
            if (position == null)
                return null;
            return new Location(GpsProvider)
            {
                Latitude = position.Value.Lat,
                Longitude = position.Value.Lon,
                Accuracy = FixAccuracy,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
        }

        private void OnDeviceFix()
        {
            List<(string Provider, ILocationListener Listener)> targets;
            lock (_requests)
                targets = _requests.ToList();
            var fix = CurrentFix();
            foreach (var request in targets)
                Deliver(fix, request);
        }

        /// <summary>Posts the fix to the listener, if it still wants fixes of its provider then.</summary>
        private void Deliver(Location fix, (string Provider, ILocationListener Listener) request)
        {
            if (fix == null)
                return;
            StandIn.Device.Post(() =>
            {
                bool stillRequested;
                lock (_requests)
                    stillRequested = _requests.Contains(request);
                if (stillRequested && StandIn.Device.GpsOn)
                    request.Listener.OnLocationChanged(fix);
            });
        }

        private void OnDeviceGps()
        {
            var on = StandIn.Device.GpsOn;
            StandIn.Device.Post(() =>
            {
                List<ILocationListener> targets;
                lock (_requests)
                    targets = _requests.Where(r => r.Provider == GpsProvider).Select(r => r.Listener).ToList();
                foreach (var listener in targets)
                {
                    if (on)
                        listener.OnProviderEnabled(GpsProvider);
                    else
                        listener.OnProviderDisabled(GpsProvider);
                }
            });
            // Back on, the GPS finds the position again.
            if (on)
                OnDeviceFix();
        }
    }
}
