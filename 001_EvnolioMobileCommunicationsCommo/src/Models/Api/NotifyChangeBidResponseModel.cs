/*
 * Notification that a driver changed the minutes of a bid on the identified ride.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyChangeBidResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }

        /// <summary>
        /// Distance in minutes
        /// </summary>
        public short Minutes { get; set; }
    }
}
