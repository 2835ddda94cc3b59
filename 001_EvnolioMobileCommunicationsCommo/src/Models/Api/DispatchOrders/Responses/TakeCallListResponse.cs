/*
 * Reply on earlier calls: whether any exist, whether any came from this user, and the call list.
 */
using System.Collections.Generic;

namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Responses
{
    public class TakeCallListResponse
    {
        public bool PreviousCalls { get; set; }

        public bool PreviousCallsFromThisUser { get; set; }

        public IEnumerable<string> Calls { get; set; }
    }
}
