/*
 * A stored ride order record; apart from its settable properties it derives only IsCurrent.
 */
using System;

namespace Pilot.Logic.Models
{
	public class SavedOrder
	{
		public string Code { get; set; }

		public string Name { get; set; }

		public string Address { get; set; }

		public string Comments { get; set; }

		public string Option { get; set; }

		public DateTime Timestamp { get; set; }

		public DateTime? Arrival { get; set; }

		public short Minutes { get; set; }

		public bool IsCanceled { get; set; }

		/// <summary>
		/// Current while not cancelled, Minutes is positive and now is at most Minutes past
		/// Timestamp in UTC; Timestamp 10:00 UTC with Minutes 5 stays current until 10:05 UTC.
		/// </summary>
		public bool IsCurrent => !this.IsCanceled && this.Minutes > 0 && this.Timestamp.AddMinutes(this.Minutes) >= DateTime.UtcNow;

		public bool NotifiedArrival { get; set; }

		public decimal Latitude { get; set; }

		public decimal Longitude { get; set; }

		public bool HasExactLocation { get; set; }

		public long? AppVersionCode { get; set; }

		public bool HasNewMessages { get; set; }

		public bool CreatedAddressRequest { get; set; }
    }
}
