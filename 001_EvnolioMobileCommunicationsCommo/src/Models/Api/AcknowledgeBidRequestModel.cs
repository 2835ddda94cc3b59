namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// A driver's acknowledgement for a bid on a ride.
    /// </summary>
    public class AcknowledgeBidRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }

        /// <summary>
        /// Acknowledge that someone positively answered to took the ride
        /// </summary>
        public bool Resolution { get; set; }

        /// <summary>
        /// Acknowledge message - if acknowledge was positive is the driver cab label
        /// </summary>
        public string Message { get; set; }
    }
}
