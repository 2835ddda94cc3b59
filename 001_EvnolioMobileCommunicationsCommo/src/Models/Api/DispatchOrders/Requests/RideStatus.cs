namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    /// <summary>
    /// Initial status of a saved ride; Confirmed (0) is the default when no value is given.
    /// </summary>
    public enum RideStatus
    {
        /// <summary>
        /// The ride is incoming and confirmed
        /// </summary>
        Confirmed,

        /// <summary>
        /// The ride is for internal use - not to broadcast to the driver
        /// </summary>
        Supressed,

        /// <summary>
        /// The ride was canceled
        /// </summary>
        Cancelled
    }
}
