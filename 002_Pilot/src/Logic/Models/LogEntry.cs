/*
 * A log record with a type, a timestamp, a value and details.
 */
using System;

namespace Pilot.Logic.Models
{
    public class LogEntry
    {
        public LogEntryType Type { get; set; }
        public DateTime Timestamp { get; set; }

        public string Value { get; set; }

        public string Details { get; set; }
    }
}
