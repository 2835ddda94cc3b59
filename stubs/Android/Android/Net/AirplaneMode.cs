// Stand-in of the device: the phone's data connection — while the device's network is off, the app's HTTP requests fail as in airplane mode.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Android.Net
{
    /// <summary>
    /// Follows Device.NetworkOn: while it is off, HttpClient.DefaultProxy (used by every handler the
    /// app creates, including SignalR's) points at a loopback port where nothing listens and which
    /// bypasses nothing, so each new connection is refused; when it is on again the default proxy
    /// is restored. The default proxy is process-wide: other HttpClients in the same process that
    /// use it fail too while the network is off (give them UseProxy = false).
    /// </summary>
    internal static class AirplaneMode
    {
        private static readonly IWebProxy Original = HttpClient.DefaultProxy;
        private static IWebProxy _dead;

        /// <summary>Called by Device.NetworkOn's setter, at once when the value changes.</summary>
        internal static void Apply()
        {
            HttpClient.DefaultProxy = StandIn.Device.NetworkOn ? Original : (_dead ??= DeadProxy());
        }

        private static IWebProxy DeadProxy()
        {
            // A port that was free a moment ago: connections to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new WebProxy(new System.Uri($"http://127.0.0.1:{port}")) { BypassProxyOnLocal = false };
        }
    }
}
