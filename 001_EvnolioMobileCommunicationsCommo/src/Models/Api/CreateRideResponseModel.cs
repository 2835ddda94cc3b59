using System.Collections.Generic;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Ride as offered to drivers.
    /// </summary>
    public class CreateRideResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        /// <summary>
        /// Retry number of this offer, used to tell a resend from the first offer.
        /// </summary>
        public int Retry { get; set; }

        public string InitiatorType { get; set; }

        public string ClientName { get; set; }
        public string Address { get; set; }
        public string Comments { get; set; }
        public string Option { get; set; }

        public DestinationModel Destination { get; set; }

        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public bool HasExactLocation { get; set; }

        /// <summary>
        /// True when the ride was assigned within a station; DistanceInfo then carries the station
        /// distance and duration.
        /// </summary>
        public bool InStation { get; set; }

        /// <summary>
        /// Distance in Km
        /// </summary>
        public decimal? Distance { get; set; }

        public DistanceInfo DistanceInfo { get; set; }
    }

    /// <summary>
    /// Distances used to allocate the ride, one entry per candidate device.
    /// </summary>
    public class DistanceInfo
    {
        /// <summary>
        /// Distance from station in Km
        /// </summary>
        public decimal? InStationDistance { get; set; }

        /// <summary>
        /// Duration from station in minutes
        /// </summary>
        public decimal? InStationDuration { get; set; }

        /// <summary>
        /// May be null or empty when no device distances were computed.
        /// </summary>
        public List<DeviceDistanceInfo> DeviceDistances { get; set; }
    }

    /// <summary>
    /// StraightDistance is always set. The routed values are null when no route could be computed.
    /// </summary>
    public class DeviceDistanceInfo
    {
        public string DeviceAppCode { get; set; }

        /// <summary>
        /// Distance in Km
        /// </summary>
        public decimal StraightDistance { get; set; }

        /// <summary>
        /// Distance in Km
        /// </summary>
        public decimal? RoutedDistance { get; set; }

        /// <summary>
        /// Duration in minutes
        /// </summary>
        public decimal? RoutedDuration { get; set; }
    }
}
