// Stand-in of the device: AndroidX.LocalBroadcastManager (broadcasts inside the app's own process).
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>One per app: receivers registered through any context get broadcasts sent through any context.</summary>
    public sealed class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly LocalBroadcastManager Instance = new LocalBroadcastManager();
        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _registrations = new List<(BroadcastReceiver, IntentFilter)>();

        private LocalBroadcastManager()
        {
        }

        public static LocalBroadcastManager GetInstance(Context context) => Instance;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_registrations)
                _registrations.Add((receiver, filter));
        }

        /// <summary>Drops every registration of the receiver.</summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_registrations)
                _registrations.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Hands the intent to every registration whose filter matches, later on the main thread
        /// (the receiver gets the application context); false when none matches.
        /// </summary>
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (_registrations)
                receivers = _registrations.Where(r => r.Filter.Matches(intent)).Select(r => r.Receiver).ToList();
            if (receivers.Count == 0)
                return false;
            StandIn.Device.Post(() =>
            {
                foreach (var receiver in receivers)
                    receiver.OnReceive(Android.App.Application.Context, intent);
            });
            return true;
        }
    }
}
