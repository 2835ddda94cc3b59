/*
 * Explicit numeric codes for how a ride resolved; None is 0, the value when unset.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public enum RideResolutionType
    {
        None = 0,

        ClientMislead = 1,
        ClientRejection = 2,
        DriverRejection = 3,
        ClientUnfulfill = 4,
        DriverUnfulfill = 5,
        Other = 6
    }
}
