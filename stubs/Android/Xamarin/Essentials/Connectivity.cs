// Stand-in of the library Xamarin.Essentials: Connectivity (the device's network state and its changes).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Reports the network as on or off from StandIn.Device and passes device changes on to
    /// subscribers on the main thread, attaching to the device event once, at the first
    /// subscription.
    /// </summary>
    public static class Connectivity
    {
        private static readonly object Gate = new object();
        private static EventHandler<ConnectivityChangedEventArgs> _changed;
        private static bool _listening;

        /// <summary>
        /// Only Internet or None come out of this stub, whereas the library can also report
        /// Unknown, Local or ConstrainedInternet.
        /// </summary>
        public static NetworkAccess NetworkAccess => StandIn.Device.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;

        /// <summary>Raised on the main thread when the device's network goes on or off.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (Gate)
                {
                    _changed += value;
                    if (!_listening)
                    {
                        _listening = true;
                        StandIn.Device.NetworkChanged += OnDeviceNetworkChanged;
                    }
                }
            }
            // Removing the last handler never detaches from StandIn.Device here, unlike the
            // library, which stops its listeners when no handler is left.
            remove
            {
                lock (Gate)
                    _changed -= value;
            }
        }

        /// <summary>
        /// Every device change raises the event here, even when the access is the same as before,
        /// unlike the library, which raises it only when the access or the connection profiles
        /// changed.
        /// </summary>
        private static void OnDeviceNetworkChanged()
        {
            var args = new ConnectivityChangedEventArgs(NetworkAccess);
            EventHandler<ConnectivityChangedEventArgs> handlers;
            lock (Gate)
                handlers = _changed;
            MainThread.BeginInvokeOnMainThread(() => handlers?.Invoke(null, args));
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }

        public override string ToString() => "NetworkAccess: " + NetworkAccess;
    }
}
