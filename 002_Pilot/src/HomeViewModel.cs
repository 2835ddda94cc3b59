/*
 * Keeps the home screen's shared objects in an AndroidX ViewModel so they outlive configuration
 * changes. These are the app state, the SignalR client, the orders, the last location, receiver
 * registration and connection-down timestamps.
 */
using Android.Locations;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using Pilot.Logic.Models;
using Pilot.Services;
using System;

namespace Pilot
{
    public class HomeViewModel : ViewModel
    {
        public ApplicationState State { get; set; }
        public SignalRClient RealtimeClient { get; set; }
        public OrderCollection Orders { get; set; }
        public SavedMessage CurrentReceivedMessage { get; set; }
        public StationedDevice CurrentStationInfo { get; set; }
        public Location LastKnownLocation { get; set; }
        public bool ReceiversRegistered { get; set; }
        public string WidgetRideIdentifier { get; set; }
        public DateTime? ConnectionDownTimestamp { get; set; }
        public DateTime? ServerConnectionDownTimestamp { get; set; }
    }
}
