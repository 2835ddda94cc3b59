/*
 * Allocated cab identifier with an estimated number of minutes.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public class CabInfo
    {
        public string CabIdentifier { get; set; }

        public short EstimatedMinutes { get; set; }
    }
}
