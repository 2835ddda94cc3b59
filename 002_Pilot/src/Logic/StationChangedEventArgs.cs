/*
 * Data for a station change: an app key, the change type and the affected device.
 */
using Pilot.Logic.Models;

namespace Pilot.Logic
{
    public class StationChangedEventArgs
    {
        public string AppKey { get; set; }
        public StationedDeviceChangeType ChangeType { get; set; }
        public StationedDevice StationedDevice { get; set; }
    }
}
