/*
 * How a cab was allocated: the nullable station id and the station name, the retry count, the
 * strategy, app or radio broadcast and its reason, and the cab.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    public class AllocationInfo
    {
        public int? StationId { get; set; }

        public string StationName { get; set; }

        public short RetryCount { get; set; }

        public string AllocationStrategy { get; set; }

        public BroadcastType BroadcastType { get; set; }

        public string BroadcastReason { get; set; }

        public CabInfo CabInfo { get; set; }
    }
}
