/*
 * Request that changes the minutes of a bid on the identified ride; short holds at most 32767.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class ChangeBidRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        /// <summary>
        /// Distance in minutes
        /// </summary>
        public short Minutes { get; set; }
    }
}
