/*
 * Phone order to save: a numeric id, the address, comments, client details, a cancel flag, the cab
 * identifier and the allocation station id. StationId is a non-nullable int, so an unset station
 * reads as 0.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public class SaveDispatchPhoneOrderRequest
    {
        public int Id { get; set; }
        public string Address { get; set; }

        public string Comments { get; set; }

        public ClientDetails Client { get; set; }

        public bool IsCanceled { get; set; }

        public string CabIdentifier { get; set; }

        /// <summary>
        /// The ID of the allocation station
        /// </summary>
        public int StationId { get; set; }
    }
}
