/*
 * Ride destination: an address, decimal coordinates, and flags for curb approach and for whether
 * the location is exact.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class DestinationModel
    {
        public DestinationModel() { }

        public string Address { get; set; }

        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public bool CurbApproach { get; set; }
        public bool HasExactLocation { get; set; }
    }
}
