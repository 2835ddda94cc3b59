namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    /// <summary>
    /// Direction of a phone call.
    /// </summary>
    public enum CallDirection
    {
        Incoming,
        Outgoing,
    }

    /// <summary>
    /// A taken call. CallId is the external id of the call.
    /// </summary>
    public class SaveTakeCallRequest
    {
        public string Phone { get; set; }

        /// <summary>
        /// The GSM operator over which the call was received
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Unique identifier for the call - external, inside system
        /// </summary>
        public string CallId { get; set; }
    }
}
