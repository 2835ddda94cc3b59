/*
 * A string extension that shortens text past a maximum length.
 */
using System;

namespace Pilot.Logic
{
    public static class TextExtensions
    {
        public static string Truncate(this string value, int maxLength, string appendMarker = "...")
        {
            if (string.IsNullOrEmpty(value)) return value;
            // The marker is not counted in maxLength. For example, "abcdef" with maxLength 3
            // becomes "abc...".
            return value.Length <= maxLength ? value : value.Substring(0, Math.Min(value.Length, maxLength)) + appendMarker;
        }
    }
}
