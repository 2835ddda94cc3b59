// Stand-in of the library Microsoft.AppCenter (AppCenter, Analytics, Crashes): writes what it receives to the device log instead of sending it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and nothing is started; only the names of the service types
        /// reach the log.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            StandIn.Device.Report("log", "AppCenter: start " + string.Join(", ", services.Select(s => s.Name)));

        public static void SetUserId(string userId) =>
            StandIn.Device.Report("log", "AppCenter: user " + userId);

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0 ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            StandIn.Device.Report("log", "AppCenter Analytics: " + name + AppCenter.Format(properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            StandIn.Device.Report("log", $"AppCenter Crashes: {exception?.GetType().Name}: {exception?.Message}{AppCenter.Format(properties)}");
    }
}
