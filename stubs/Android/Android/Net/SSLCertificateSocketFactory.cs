// Stand-in of the device: Android.Net.SSLCertificateSocketFactory and SSLSessionCache (named by the app's HTTP handler; the stand-in's HTTP goes through .NET's own TLS).
namespace Android.Net
{
    public class SSLCertificateSocketFactory : Javax.Net.Ssl.SSLSocketFactory
    {
        private SSLCertificateSocketFactory(int handshakeTimeoutMillis)
        {
            HandshakeTimeoutMillis = handshakeTimeoutMillis;
        }

        internal int HandshakeTimeoutMillis { get; }

        public static Javax.Net.Ssl.SSLSocketFactory GetDefault(int handshakeTimeoutMillis, SSLSessionCache cache) =>
            new SSLCertificateSocketFactory(handshakeTimeoutMillis);
    }

    public sealed class SSLSessionCache : Java.Lang.Object
    {
    }
}
