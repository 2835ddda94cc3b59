/*
 * Channels a ride can arrive through; Phone is 0, so an unset value reads as Phone.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public enum RideIncomingType
    {
        Phone,
        App,
        Manual
    }
}
