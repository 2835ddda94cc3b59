/*
 * Turns log entries into short Romanian display text. TranslateType maps each entry type to a
 * label, and both extension methods reuse it.
 */
using Pilot.Logic.Models;

namespace Pilot.Logic.Converters
{
    public static class LogEntryConverter
    {
        public static string GetTranslatedType(this LogEntry log)
        {
            return TranslateType(log.Type);
        }

        public static string GetStringRepresentation(this LogEntry log)
        {
            // ToLocalTime converts a UTC or unspecified timestamp to device time and leaves a
            // local one as it is.
            return $"{log.Timestamp.ToLocalTime():dd-MM HH:mm:ss} - {TranslateType(log.Type)}";
        }

        public static string TranslateType(LogEntryType type)
        {
            // Any type without its own arm, including values added to the enum later, shows as
            // "GENERIC".
            return type switch
            {
                LogEntryType.RideReceived => "NOTIFICARE CURSĂ",
                LogEntryType.SendBid => "PARTICIPARE",
                LogEntryType.RideConfirmation => "CONFIRMARE",
                LogEntryType.NetworkAvailability => "INTERNET",
                LogEntryType.StationChange => "STAȚIE",
                _ => "GENERIC",
            };
        }
    }
}
