/*
 * Driver position report: decimal coordinates, a bid listening flag, the speed with its HasSpeed
 * flag, GPS accuracy, GSM strength, and a flag for a mock location provider.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class UpdatePositionRequestModel
    {
        public string DriverUserId { get; set; }

        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }

        public bool IsListeningForBids { get; set; }

        public decimal Speed { get; set; }
        public bool HasSpeed { get; set; }
        public decimal GpsAccuracy { get; set; }
        public string GsmPrecisionStrength { get; set; }

        public bool IsFromMockProvider { get; set; }
    }
}
