/*
 * Ride progress broadcast with the same seconds-left and participant fields.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class UpdateRideResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public short SecondsLeft { get; set; }

        public short Participants { get; set; }
    }
}
