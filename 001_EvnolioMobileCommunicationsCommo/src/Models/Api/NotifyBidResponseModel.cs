/*
 * Bid notification for a ride: the bidding driver's user id, cab label, name and car registration,
 * the minutes, a decimal position, the nullable distance in km and the seconds in station.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyBidResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }
        public string CabLabel { get; set; }
        public string DriverName { get; set; }
        public string CarRegistrationNumber { get; set; }
        /// <summary>
        /// Short value, so at most 32767 minutes.
        /// </summary>
        public short Minutes { get; set; }

        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        /// <summary>
        /// In km
        /// </summary>
        public decimal? Distance { get; set; }

        /// <summary>
        /// Driver seconds in station
        /// </summary>
        public int SecondsInStation { get; set; }
    }
}
