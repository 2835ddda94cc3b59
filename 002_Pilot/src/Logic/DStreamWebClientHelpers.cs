/*
 * Android HTTP handler that supplies its own TLS settings. The socket factory is the platform
 * default with a 1000 ms handshake timeout and no session cache. The hostname verifier passes
 * every check to HttpsURLConnection's default verifier.
 */
using Android.Net;
using Java.Net;
using Javax.Net.Ssl;
using Xamarin.Android.Net;

namespace Pilot.Logic
{
    class IgnoreSSLClientHandler : AndroidClientHandler
    {
        protected override SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection)
        {
            return SSLCertificateSocketFactory.GetDefault(1000, null);
        }
        protected override IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection)
        {
            return new IgnoreSSLHostnameVerifier();
        }
    }

    class IgnoreSSLHostnameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return HttpsURLConnection.DefaultHostnameVerifier.Verify(hostname, session);
        }
    }
}
