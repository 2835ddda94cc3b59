/*
 * Request that confirms a bidding driver for the identified ride, with message and details text.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class ConfirmBidderRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }

        public string Message { get; set; }
        public string Details { get; set; }
    }
}
