/*
 * Close notification for the identified ride, with its close type string.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyCloseRideResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string CloseType { get; set; }
    }
}
