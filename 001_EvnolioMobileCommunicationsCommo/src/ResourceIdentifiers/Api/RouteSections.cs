/*
 * Route path segments split into entity names and action names. RouteTemplates builds
 * DriverDevices and ClientDevices by joining the Devices entity with Drivers or Clients through a
 * slash, so renaming a value here breaks that match.
 */
namespace Evnolio.Mobile.Communications.Common.ResourceIdentifiers.Api
{
    public class RouteSections
    {
        public class Entities
        {
            public const string Devices = "devices";
            public const string Users = "users";
            public const string Drivers = "drivers";
            public const string Clients = "clients";
        }

        public class Actions
        {
            public const string Register = "register";
            public const string UserInfo = "user-info";
            public const string Phone = "phone";
            public const string Username = "username";
        }
    }
}
