/*
 * Client contact details for a dispatch order: phone, name and comments.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public class ClientDetails
    {
        public string Phone { get; set; }

        public string Name { get; set; }

        public string Comments { get; set; }
    }
}
