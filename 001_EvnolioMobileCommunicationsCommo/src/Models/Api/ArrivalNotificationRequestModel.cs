/*
 * Request that carries only the ride identifier, exposed through IRideIdentification.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class ArrivalNotificationRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }
    }
}
