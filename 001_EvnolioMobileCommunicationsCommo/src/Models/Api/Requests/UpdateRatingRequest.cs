/*
 * Rating update that links a ride with its driver and client users, plus a decimal rating value.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.Requests
{
    public class UpdateRatingRequest: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }
        public string ClientUserId { get; set; }

        public decimal Value { get; set; }
    }
}
