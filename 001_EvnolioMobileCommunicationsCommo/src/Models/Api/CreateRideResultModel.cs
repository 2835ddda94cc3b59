/*
 * Result of creating a ride: the current retry and recipient counts, whether it was propagated,
 * and an error description.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class CreateRideResultModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }
        public short CurrentRetry { get; set; }
        public short CurrentRecipients { get; set; }

        public bool IsPropagated { get; set; }

        public string ErrorDescription { get; set; }
    }
}
