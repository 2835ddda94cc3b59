// Stand-in of the device: Android.Locations.Location, a position fix.
using System;

namespace Android.Locations
{
    public class Location : Java.Lang.Object, Android.OS.IParcelable
    {
        private const double EarthRadiusMeters = 6371008.8;
        private float _accuracy;
        private float _speed;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>UTC time of the fix in milliseconds since 1970.</summary>
        public long Time { get; set; }

        /// <summary>Estimated horizontal accuracy in metres; setting it makes HasAccuracy true.</summary>
        public float Accuracy
        {
            get => _accuracy;
            set { _accuracy = value; HasAccuracy = true; }
        }

        public bool HasAccuracy { get; private set; }

        /// <summary>Speed in metres per second; setting it makes HasSpeed true.</summary>
        public float Speed
        {
            get => _speed;
            set { _speed = value; HasSpeed = true; }
        }

        public bool HasSpeed { get; private set; }

        /// <summary>Whether the fix came from a mock location provider (API 31 name).</summary>
        public bool Mock { get; set; }

        /// <summary>The name before API 31 for <see cref="Mock"/>.</summary>
        public bool IsFromMockProvider => Mock;

        /// <summary>Great-circle (haversine) distance in metres.</summary>
        public float DistanceTo(Location dest) => (float)Distance(Latitude, Longitude, dest.Latitude, dest.Longitude);

        internal static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double ToRad(double d) => d * Math.PI / 180.0;
            var dLat = ToRad(lat2 - lat1);
            var dLon = ToRad(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRad(lat1)) * Math.Cos(ToRad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public override string ToString() =>
            FormattableString.Invariant($"Location[{Provider} {Latitude:0.000000},{Longitude:0.000000}{(HasAccuracy ? $" hAcc={Accuracy}" : "")}{(HasSpeed ? $" vel={Speed}" : "")}]");
    }
}
