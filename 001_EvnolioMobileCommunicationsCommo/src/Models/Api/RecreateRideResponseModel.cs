/*
 * Notification to recreate a ride with its initiator, client, address, comments, option,
 * destination and decimal coordinates, plus its original minutes as a short.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class RecreateRideResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string InitiatorType { get; set; }

        public string ClientName { get; set; }
        public string Address { get; set; }
        public string Comments { get; set; }
        public string Option { get; set; }
        public DestinationModel Destination { get; set; }

        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public bool HasExactLocation { get; set; }

        public short OriginalMinutes { get; set; }
    }
}
