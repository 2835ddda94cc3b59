/*
 * An AndroidX ViewModel that holds the application state, the backend and realtime clients, the
 * message and announcement stores, and a saved process ID. All of them are settable properties, so
 * they outlive a configuration change of the activity that owns the model.
 */
using AndroidX.Lifecycle;
using Pilot.Logic.Models;
using Pilot.Services;
namespace Pilot
{
    public class ActivityViewModel : ViewModel
    {
        public ApplicationState State { get; set; }
        public Services.BackendClient BackendClient { get; set; }
        public SignalRClient RealtimeClient { get; set; }
        public DispatchMessagesStore MessagesStore { get; set; }
        public DispatchAnouncementsStore AnouncementsStore { get; set; }

        public string SavedProcessID { get; set; }
    }
}
