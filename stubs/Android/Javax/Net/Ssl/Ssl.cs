// Stand-in of the library Javax.Net.Ssl (Java's TLS types that the app's HTTP handler names).
using System;

namespace Javax.Net.Ssl
{
    public abstract class SSLSocketFactory : Java.Lang.Object
    {
    }

    public interface ISSLSession : Java.Lang.IJavaObject
    {
        /// <summary>The host name of the peer the session is with.</summary>
        string PeerHost { get; }
    }

    public interface IHostnameVerifier : Java.Lang.IJavaObject
    {
        bool Verify(string hostname, ISSLSession session);
    }

    public abstract class HttpsURLConnection : Java.Lang.Object
    {
        /// <summary>Accepts a host name only for a session with that same host.</summary>
        public static IHostnameVerifier DefaultHostnameVerifier { get; } = new SameHostVerifier();

        private sealed class SameHostVerifier : Java.Lang.Object, IHostnameVerifier
        {
            public bool Verify(string hostname, ISSLSession session) =>
                session != null && hostname != null && string.Equals(session.PeerHost, hostname, StringComparison.OrdinalIgnoreCase);
        }
    }
}
