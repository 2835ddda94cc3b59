/*
 * Formats a saved message as its timestamp as stored, then a read or unread label.
 */
using Pilot.Logic.Models;

namespace Pilot.Logic.Converters
{
    public static class SavedMessageConverter
    {
        public static string GetStringRepresentation(this SavedMessage message)
        {
            return $"{message.Timestamp:dd-MMM HH:mm}" + " - " + (message.Read ? "Citit" : "Anunț nou");
        }
    }
}
