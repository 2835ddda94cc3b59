/*
 * An AndroidX ViewModel for the dispatch communication screen. It holds the state, the realtime
 * client, the message store and a set of string keys.
 */
using System.Collections.Generic;
using AndroidX.Lifecycle;
using Pilot.Logic.Models;
using Pilot.Services;
namespace Pilot
{
    public class DispatchCommunicationViewModel : ViewModel
    {
        public ApplicationState State { get; set; }
        private HashSet<string> _messagesSet;
        /// <summary>
        /// The set is created on first read, so callers never get null and always get the same
        /// instance afterwards.
        /// </summary>
        public HashSet<string> MessagesSet => _messagesSet ?? (_messagesSet = new HashSet<string>());
        public SignalRClient RealtimeClient { get; set; }
        public DispatchMessagesStore MessagesStore { get; set; }
    }
}
