/*
 * Plain data holder for a dispatch message between two correspondents, each given by a type and an
 * identifier. It carries text, an audio flag, an insertion time and an optional first-read time.
 */
using System;
using Pilot.Logic;

namespace Pilot.Services.Backend
{
    public class DispatchMessage
    {
        public string Id { get; set; }
        public CorrespondentType RecipientType { get; set; }
        public string Recipient { get; set; }
        public CorrespondentType InitiatorType { get; set; }
        public string Initiator { get; set; }
        public DateTime Inserted { get; set; }
        public DateTime? FirstRead { get; set; }
        public string TextContent { get; set; }
        public bool HasAudio { get; set; }
    }
}
