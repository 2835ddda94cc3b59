// Stand-in of the library Google Maps (Android.Gms.Maps.Model): positions, markers, camera positions, icons and styles.
using System;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Latitude and longitude are stored as given here, where Google's LatLng clamps latitude
        /// to -90..90 and wraps longitude into -180 inclusive to 180 exclusive.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>
        /// Prints "lat,lng" with five decimals, where Google's LatLng prints "lat/lng: (lat,lng)".
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.00000},{Longitude:0.00000}");
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId)
        {
            ResourceId = resourceId;
        }

        internal int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal string Title { get; private set; }
        internal LatLng Position { get; private set; }
        internal BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { Icon = iconDescriptor; return this; }
    }

    /// <summary>A marker on a map; Remove takes it off.</summary>
    public sealed class Marker : Java.Lang.Object
    {
        private readonly GoogleMap _map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            _map = map;
            Title = options.Title;
            Position = options.Position ?? throw new ArgumentException("no position");
            Icon = options.Icon;
        }

        public string Title { get; }
        public LatLng Position { get; }
        internal BitmapDescriptor Icon { get; }

        public void Remove() => _map.RemoveMarker(this);

        public override string ToString() => (string.IsNullOrEmpty(Title) ? "marker" : Title) + " at " + Position;
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        private CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }

        public static Builder InvokeBuilder() => new Builder();

        public override string ToString() => FormattableString.Invariant($"{Target} zoom {Zoom:0.#}");

        internal static CameraPosition Initial => new CameraPosition(new LatLng(0, 0), 0f);

        public sealed class Builder : Java.Lang.Object
        {
            private LatLng _target;
            private float _zoom;

            public Builder Target(LatLng location) { _target = location; return this; }
            public Builder Zoom(float zoom) { _zoom = zoom; return this; }
            public CameraPosition Build() => new CameraPosition(_target ?? throw new InvalidOperationException("no target"), _zoom);
        }
    }

    /// <summary>A map style as a JSON array of style rules.</summary>
    public sealed class MapStyleOptions : Java.Lang.Object
    {
        public MapStyleOptions(string json)
        {
            Json = json;
        }

        internal string Json { get; }
    }
}
