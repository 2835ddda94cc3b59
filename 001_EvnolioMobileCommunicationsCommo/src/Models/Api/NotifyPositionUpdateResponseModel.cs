/*
 * Driver position broadcast: decimal coordinates, whether the driver listens for bids, GPS
 * accuracy, and GSM signal strength as text.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyPositionUpdateResponseModel
    {
        public string DriverUserId { get; set; }

        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public bool IsListeningForBids { get; set; }

        public decimal GpsAccuracy { get; set; }
        public string GsmPrecisionStrength { get; set; }
    }
}
