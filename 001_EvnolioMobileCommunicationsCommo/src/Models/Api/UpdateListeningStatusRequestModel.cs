/*
 * Sets whether a driver user is listening for bids.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class UpdateListeningStatusRequestModel
    {
        public string DriverUserId { get; set; }
        public bool IsListeningForBids { get; set; }
    }
}
