using System;

namespace Pilot.Logic.Models
{
	/// <summary>
	/// Stored dispatch announcement with read state and optional audio.
	/// </summary>
	public class SavedMessage
	{
		public string Code { get; set; }

		public string Destination { get; set; }

		public string Text { get; set; }

		public DateTime Timestamp { get; set; }

		public string Author { get; set; }

		public bool Read { get; set; }

		public DateTime ReadTimeStamp { get; set; }

		public bool HasAudio { get; set; }
	}
}
