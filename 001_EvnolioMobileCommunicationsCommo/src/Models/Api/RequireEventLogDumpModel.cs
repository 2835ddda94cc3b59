/*
 * Names the driver user whose event log dump is requested.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class RequireEventLogDumpModel
    {
        public string DriverUserId { get; set; }
    }
}
