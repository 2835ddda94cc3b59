/*
 * Ride cancellation request: the ride identifier plus a reason and an additional reason string.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class CancelRideRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string Reason { get; set; }
        public string AdditionalReason { get; set; }
    }
}
