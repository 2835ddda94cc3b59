/*
 * Plain data holder for a station: an integer id, a name, and a centroid as decimal latitude and
 * longitude.
 */
using Android.Gms.Maps.Model;
using Pilot.Services.Backend;

namespace Pilot.Services.Backend
{
    public class GeoStation
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal CentroidLatitude { get; set; }
        public decimal CentroidLongitude { get; set; }
    }
}
