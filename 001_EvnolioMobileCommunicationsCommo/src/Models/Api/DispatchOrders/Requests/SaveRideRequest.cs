namespace Evnolio.Mobile.Communications.Common.Models.Api.DispatchOrders.Requests
{
    /// <summary>
    /// Ride record saved by dispatch.
    /// </summary>
    public class SaveRideRequest
    {
        public string Identification { get; set; }

        /// <summary>
        /// The location of the pickup of the ride
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Options chosen in the incoming call
        /// </summary>
        public string Options { get; set; }

        public string Comments { get; set; }

        public ClientDetails ClientDetails { get; set; }

        /// <summary>
        /// Details about the allocation of the cab to this ride
        /// </summary>
        public AllocationInfo AllocationInfo { get; set; }

        /// <summary>
        /// Information about how the ride was registered
        /// </summary>
        public RideIncomingInfo Incoming { get; set; }

        /// <summary>
        /// The duration of the ride, in minutes
        /// </summary>
        public short Duration { get; set; }

        /// <summary>
        /// Whether the ride is confirmed, canceled or suppressed
        /// </summary>
        public RideStatus InitialStatus { get; set; }
    }
}
