/*
 * Ride progress update: seconds left and participant count, both short values.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class UpdateRideRequestModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public short SecondsLeft { get; set; }

        public short Participants { get; set; }
    }
}
