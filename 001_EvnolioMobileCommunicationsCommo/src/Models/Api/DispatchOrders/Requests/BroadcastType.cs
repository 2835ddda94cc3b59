namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    /// <summary>
    /// Broadcast channel of an order; App is the default value.
    /// </summary>
    public enum BroadcastType
    {
        /// <summary>
        /// App broadcast
        /// </summary>
        App,

        /// <summary>
        /// The order was broadcasted by radio
        /// </summary>
        Radio
    }
}
