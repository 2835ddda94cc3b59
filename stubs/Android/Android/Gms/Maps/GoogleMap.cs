// Stand-in of the library Google Maps (Android.Gms.Maps): the map, its camera, markers, style and settings, kept so the screen can list them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    /// <summary>
    /// Keeps a map's camera, style, flags and markers in memory without drawing anything, so that
    /// Describe can print them as one line; AddMarker and RemoveMarker share one locked list.
    /// </summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;

        private readonly List<Marker> _markers = new List<Marker>();
        private MapStyleOptions _style;
        private bool _myLocationEnabled;

        internal GoogleMap()
        {
        }

        public int MapType { get; set; } = MapTypeNormal;
        public bool TrafficEnabled { get; set; }
        public bool BuildingsEnabled { get; set; } = true;
        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; } = CameraPosition.Initial;

        /// <summary>The blue dot of the phone's own position; needs the location permission.</summary>
        public bool MyLocationEnabled
        {
            get => _myLocationEnabled;
            set
            {
                if (value && !StandIn.Device.IsGranted("android.permission.ACCESS_FINE_LOCATION") && !StandIn.Device.IsGranted("android.permission.ACCESS_COARSE_LOCATION"))
                    throw new Java.Lang.SecurityException("my location requires permission ACCESS_FINE_LOCATION or ACCESS_COARSE_LOCATION");
                _myLocationEnabled = value;
            }
        }

#pragma warning disable CS0067 // raised by a tap on a marker, which the stand-in's screen does not offer
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
#pragma warning restore CS0067

        /// <summary>Applies the JSON style; false (style unchanged) when it does not parse as a JSON array.</summary>
        public bool SetMapStyle(MapStyleOptions style)
        {
            if (style != null)
            {
                try
                {
                    using var document = JsonDocument.Parse(style.Json);
                    if (document.RootElement.ValueKind != JsonValueKind.Array)
                        return false;
                }
                catch (JsonException)
                {
                    return false;
                }
            }
            _style = style;
            return true;
        }

        /// <summary>Moves the camera (the stand-in draws no frames in between); the callback's OnFinish follows after the duration.</summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            // The camera takes the target position at once, unlike the Maps library, which moves
            // it over the duration; OnCancel is never called here, even when another move starts
            // before the first OnFinish.
            CameraPosition = update.Position;
            if (callback != null)
                StandIn.Device.PostDelayed(callback.OnFinish, Math.Max(0, durationMs));
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            lock (_markers)
                _markers.Add(marker);
            return marker;
        }

        internal void RemoveMarker(Marker marker)
        {
            lock (_markers)
                _markers.Remove(marker);
        }

        /// <summary>One line for the screen: camera, style, flags and markers.</summary>
        internal string Describe()
        {
            var parts = new List<string> { "camera " + CameraPosition };
            if (_style != null)
            {
                using var document = JsonDocument.Parse(_style.Json);
                var rules = document.RootElement.GetArrayLength();
                parts.Add(rules == 0 ? "default style" : $"custom style ({rules} rules)");
            }
            if (MyLocationEnabled)
                parts.Add("my location");
            if (TrafficEnabled)
                parts.Add("traffic");
            lock (_markers)
                parts.Add(_markers.Count == 0 ? "no markers" : "markers: " + string.Join(", ", _markers));
            return string.Join("; ", parts);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            /// <summary>True stops the default reaction (info window and camera move).</summary>
            public bool Handled { get; set; }
            public Marker Marker { get; }
        }

        public interface ICancelableCallback : Java.Lang.IJavaObject
        {
            void OnCancel();
            void OnFinish();
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        internal UiSettings()
        {
        }

        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }

    public static class MapsInitializer
    {
        public static int Initialize(Android.Content.Context context) =>
            StandIn.Device.PlayServices ? Android.Gms.Common.ConnectionResult.Success : Android.Gms.Common.ConnectionResult.ServiceMissing;
    }

    public interface IOnMapReadyCallback : Java.Lang.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }
}
