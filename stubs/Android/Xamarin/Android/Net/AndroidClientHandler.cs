// Stand-in of the library Xamarin.Android.Net: AndroidClientHandler, the HTTP handler on Android's own network stack (here .NET's HttpClientHandler).
using System.Net.Http;
using Javax.Net.Ssl;

namespace Xamarin.Android.Net
{
    /// <summary>
    /// Sends requests as HttpClientHandler does (with the platform's own certificate and host name
    /// checks). The two SSL hooks exist for subclasses to override; the stand-in's TLS is .NET's, so
    /// it does not consult them.
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
        protected virtual SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection) => null;

        protected virtual IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection) => null;
    }
}
