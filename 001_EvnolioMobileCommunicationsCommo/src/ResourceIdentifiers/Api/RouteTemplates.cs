/*
 * DriverDevices and ClientDevices join RouteSections entity names with a slash.
 */
namespace Evnolio.Mobile.Communications.Common.ResourceIdentifiers.Api
{
    public class RouteTemplates
    {
        public const string DriverDevices = "devices/drivers";
        public const string ClientDevices = "devices/clients";
        public const string Users = "users";
    }
}
