/*
 * Arrival notification that carries only the identifier of the ride.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyArrivalResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }
    }
}
