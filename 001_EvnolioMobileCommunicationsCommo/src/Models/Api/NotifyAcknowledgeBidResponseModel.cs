namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Acknowledgement as forwarded to listeners; it has no DriverUserId.
    /// </summary>
    public class NotifyAcknowledgeBidResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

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
