/*
 * A chat message with its direction, author, content, send and read timestamps, and an audio flag.
 */
using System;

namespace Pilot.Logic.Models
{
    public class ChatMessage
    {
        public bool Outgoing { get; set; }
        public bool Special { get; set; }
        public string Identifier { get; set; }

        public string Content { get; set; }
        public string Author { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool Read { get; set; }
        public DateTime ReadTimeStamp { get; set; }
        public bool HasAudio { get; set; }
    }
}
