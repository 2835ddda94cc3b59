/*
 * Announcement payload with an identifier, a destination, the text, audio and reply flags, and an
 * insertion time.
 */
using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class AnnouncementRequestModel
    {
        public string Identifier { get; set; }
        public string Destination { get; set; }
        public string Message { get; set; }
        public bool HasAudio { get; set; }
        /// <summary>
        /// Nullable, so the insertion time can be left out.
        /// </summary>
        public DateTime? Inserted { get; set; }
        public bool AllowsReply { get; set; }
    }
}
