/*
 * Bid from a driver on a ride: the minutes, plus a distance and coordinates that are nullable and
 * may be left null.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class SendBidRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }

        public short Minutes { get; set; }

        public decimal? Distance { get; set; }

        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }
}
