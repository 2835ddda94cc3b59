/*
 * Two plain data records for devices at stations: StationedDeviceInfo keeps the key, cab label and
 * last stationed time, and StationedDevice adds station id, name, last update and a station time
 * string.
 */
using System;

namespace Pilot.Logic.Models
{
	public class StationedDeviceInfo
	{
		public string ApplicationKey { get; set; }

		public string CabLabel { get; set; }

		public DateTime LastStationed { get; set; }
	}

	public class StationedDevice
	{
		public string ApplicationKey { get; set; }

		public string CabLabel { get; set; }

		public int StationId { get; set; }

		public string StationName { get; set; }

		public DateTime LastStationed { get; set; }

		public DateTime LastUpdate { get; set; }

		public string StationTime { get; set; }
	}
}
