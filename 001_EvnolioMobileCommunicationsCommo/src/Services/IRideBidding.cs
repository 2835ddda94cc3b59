using Evnolio.Mobile.Communications.Common.Models.Api;
using System.Threading.Tasks;

namespace Evnolio.Mobile.Communications.Common.Services
{
    /// <summary>
    /// Every call returns a Task, so callers must await it to observe completion or failure; only
    /// CreateRide yields a result model.
    /// </summary>
    public interface IRideBidding
    {
        Task<CreateRideResultModel> CreateRide(CreateRideRequestModel request);
        Task CancelRide(CancelRideRequestModel request);
        Task UpdateRide(UpdateRideRequestModel request);
        Task SendBid(SendBidRequestModel request);
        Task ChangeBid(ChangeBidRequestModel request);
        /// <summary>
        /// Called by the rider side to acknowledge a bid a driver sent or changed.
        /// </summary>
        Task AcknowledgeBid(AcknowledgeBidRequestModel request);
        Task ConfirmBidder(ConfirmBidderRequestModel request);
        Task AcknowledgeConfirmation(AcknowledgeConfirmationRequestModel request);
        Task SendArrivalNotification(ArrivalNotificationRequestModel request);
        Task CloseRide(CloseRideRequestModel request);
        Task UpdateListeningStatus(UpdateListeningStatusRequestModel request);
        /// <summary>
        /// Unlike the other members this takes no request model, so the caller cannot say which
        /// confirmation should be resent.
        /// </summary>
        Task AskForConfirmationResending();
    }

    /// <summary>
    /// Each option's value is its own member name via nameof, so renaming a constant also changes
    /// the string sent and compared; stored or exchanged values would then stop matching.
    /// </summary>
    public static class RideOptions
    {
        /// <summary>
        /// This is to mark that a ride requires items to be bought on the way.
        /// </summary>
        public const string Shopping = nameof(Shopping);
        
        /// <summary>
        /// This is to mark that a ride requires transporting of people.
        /// </summary>
        public const string Transport = nameof(Transport);

        /// <summary>
        /// This is to mark that a ride requires items to be carried on the way, e.g. to be prched up from other locations.
        /// </summary>
        public const string Errands = nameof(Errands);

        /// <summary>
        /// This is to mark that a ride requires transporting of pets.
        /// </summary>
        public const string Pets = nameof(Pets);

        /// <summary>
        /// This is to mark that a ride requires transporting of personal luggage.
        /// </summary>
        public const string Luggage = nameof(Luggage);

        /// <summary>
        /// This is to mark that a ride requires transporting of jumpstart cables.
        /// </summary>
        public const string JumpstartCables = nameof(JumpstartCables);

        /// <summary>
        /// This is to mark that a ride requires credit card payment.
        /// </summary>
        public const string CardPayment = nameof(CardPayment);
    }
}
