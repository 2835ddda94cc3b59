/*
 * Checks whether a time of day falls within a daily window, including windows that wrap past
 * midnight.
 */
using System;

namespace Pilot.Logic
{
    public static class DateTimeExtensions
    {
        public static bool IsTimeOfDayBetween(this DateTime time, TimeSpan startTime, TimeSpan endTime)
        {
            if (endTime == startTime)
            {
                return true;
            }
            else if (endTime < startTime)
            {
                // The window wraps midnight. For example, a 22:00–06:00 window accepts 23:30 and
                // 05:00.
                return time.TimeOfDay <= endTime || time.TimeOfDay >= startTime;
            }
            else
            {
                return time.TimeOfDay >= startTime && time.TimeOfDay <= endTime;
            }
        }
    }
}
