namespace Evnolio.Mobile.Communications.Common.Configuration.Identity
{
    /// <summary>
    /// Hardcoded clients, so that communication between mobile app and backend can occur.
    /// Note this is not sensitive information, as it is always visble in HTTP package, either from client or from gateway.
    /// It is just a way to enforce standards.
    /// </summary>
    public static class Clients
    {
        public const string MobileAppDrivers = "openIdConnectClient-mobile-drivers-com.lannomex.evnolio.pilot";

        /// <summary>
        /// One group per tenant, each with a mobile and a web client id.
        /// </summary>
        public static class General
        {
            public const string MobileAppClients = "openIdConnectClient-mobile-clients-general-com.lannomex.evnolio.pilot";
            public const string WebApp = "openIdConnectClient-general.backend.evnolio-mobile.lannomex.example";
        }

        public static class Welvinor
        {
            public const string MobileAppClients = "openIdConnectClient-mobile-clients-welvinor-com.lannomex.evnolio.pilot";
            public const string WebApp = "openIdConnectClient-welvinor.backend.evnolio-mobile.lannomex.example";
        }

        public static class Zentalor
        {
            public const string MobileAppClients = "openIdConnectClient-mobile-clients-zentalor-com.lannomex.evnolio.pilot";
            public const string WebApp = "openIdConnectClient-zentalor.backend.evnolio-mobile.lannomex.example";
        }
    }
}
