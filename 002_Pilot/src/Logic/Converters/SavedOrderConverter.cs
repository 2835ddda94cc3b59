/*
 * Converts saved orders to and from JSON and formats them as list lines.
 */
using Pilot.Logic.Models;
using System.Text.Json;

namespace Pilot.Logic.Converters
{
    public static class SavedOrderConverter
    {
        public static SavedOrder DeserializeOrder(this string value)
        {
            // Case-insensitive matching lets camelCase or PascalCase JSON fill the properties.
            // Serializing uses default options, so the output keeps the C# property names.
            return JsonSerializer.Deserialize<SavedOrder>(value, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
        }

        public static string GetSerialized(this SavedOrder order)
        {
            return JsonSerializer.Serialize(order);
        }

        public static string GetStringRepresentation(this SavedOrder order)
        {
            // The time is shown in device-local time, and " | MESAJE NOI" is added only when the
            // order has new messages.
            return $"{order.Timestamp.ToLocalTime():dd-MM HH:mm} | {order.Address}" + (order.HasNewMessages ? " | MESAJE NOI" : string.Empty);
        }

        private static string CleanDetails(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return value.Replace("|", string.Empty);
            return value;
        }
    }
}
