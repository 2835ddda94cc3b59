/*
 * A device's station assignment: station id and name, the last stationed and last update times, a
 * supervisor flag and the station time as text.
 */
using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class StationedDeviceViewModel
    {
        public int StationId { get; set; }

        public string StationName { get; set; }

        public DateTime LastStationed { get; set; }

        public DateTime LastUpdate { get; set; }

        public bool IsSupervisor { get; set; }

        public string StationTime { get; set; }
    }
}
