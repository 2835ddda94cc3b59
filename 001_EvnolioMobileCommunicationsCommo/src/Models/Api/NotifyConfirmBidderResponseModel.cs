/*
 * Confirmation notification for a ride: a cancelled flag, the driver user id and cab label, and
 * the reason and additional reason.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyConfirmBidderResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public bool IsCancelled { get; set; }
        public string DriverUserId { get; set; }
        public string CabLabel { get; set; }
        public string Reason { get; set; }
        public string AdditionalReason { get; set; }
    }
}
