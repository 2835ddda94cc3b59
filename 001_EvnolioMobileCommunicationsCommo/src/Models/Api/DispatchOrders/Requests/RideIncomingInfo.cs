/*
 * How a ride came in: the Phone, App or Manual type, plus a subtype, details and the operator.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public class RideIncomingInfo
    {
        public RideIncomingType Type { get; set; }

        public string Subtype { get; set; }

        public string Details { get; set; }

        public string Operator { get; set; }
    }
}
