/*
 * Request to create a ride: the initiator type and version, client name and phone, pickup address
 * and decimal coordinates with an exact-location flag, an optional destination, comments and
 * option, plus nullable station and retry data.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class CreateRideRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        /// <summary>
        /// incoming(phone), client or operator
        /// </summary>
        public string InitiatorType { get; set; }

        public string InitiatorVersion { get; set; }

        public string ClientName { get; set; }
        public string ClientPhone { get; set; }

        public string Address { get; set; }

        public DestinationModel Destination { get; set; }

        public string Comments { get; set; }

        public string Option { get; set; }

        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }

        public bool HasExactLocation { get; set; }

        /// <summary>
        /// Station id, distance and duration are nullable, so each can be absent.
        /// </summary>
        public int? StationId { get; set; }
        public decimal? StationDistance { get; set; }
        public decimal? StationDuration { get; set; }

        /// <summary>
        /// Null when no retry count is given; short holds at most 32767.
        /// </summary>
        public short? RetryCount { get; set; }
    }
}
