/*
 * Request that closes the identified ride, with the close type passed as a string.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class CloseRideRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string CloseType { get; set; }
    }
}
