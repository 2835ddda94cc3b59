namespace Evnolio.Mobile.Communications.Common.Configuration.Identity
{
    /// <summary>
    /// Hardcoded client secrets, so that communication between mobile app and backend can occur.
    /// Note this is not sensitive information, as it is always visble in HTTP package, either from client or from gateway.
    /// It is just a way to enforce standards.
    /// </summary>
    public static class ClientSecrets
    {
        public const string WelvinorWebApp = "<WELVINOR_WEB_APP_CLIENT_SECRET>";
        public const string GeneralWebApp = "<GENERAL_WEB_APP_CLIENT_SECRET>";
        public const string ZentalorWebApp = "<ZENTALOR_WEB_APP_CLIENT_SECRET>";
    }
}
