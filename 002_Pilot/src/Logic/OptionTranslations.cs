using System.Text;

namespace Pilot.Logic
{
    /// <summary>
    /// Holds extensions for translating dispatch symbols from comment string.
    /// </summary>
    public static class OptionTranslations
    {
        /// <summary>
        /// Gets a comment string which contains editable variables that are meant to be translated.
        /// </summary>
        public static string ProcessComments(this string comments, string option)
        {
            // Each non-blank part goes on its own line, so the result ends with a newline. If both
            // inputs are blank, it returns an empty string.
            var processedComments = new StringBuilder();

            // Walk around any comment that comes from the server that has special dispatch keys
            if (!string.IsNullOrWhiteSpace(comments))
                processedComments.AppendLine(ReplaceCommonOptions(comments, option));

            if (!string.IsNullOrWhiteSpace(option))
                processedComments.AppendLine(GetTranslatedOption(option));

            return processedComments.ToString();
        }

        /// <summary>
        /// Tokens are only replaced when no explicit option was given. Otherwise the comment is
        /// returned untouched, so the same option is not shown twice.
        /// </summary>
        private static string ReplaceCommonOptions(string comments, string option)
        {
            // Don't replace options in the comment if they were also specified in the option
            if (!string.IsNullOrWhiteSpace(option))
                return comments;

            // Check if the value doesn't contain any option before trying to replace them
            if (!comments.Contains("["))
                return comments;

            // Replace is ordinal and case-sensitive, so "[TM]" stays as typed. Some tokens contain
            // a space, such as "[c com]" and "[c cab]", and must match exactly.
            return comments.Replace("[tm]", GetTranslatedOption("Transport"))
                           .Replace("[txs]", GetTranslatedOption("Shopping"))
                           .Replace("[c com]", GetTranslatedOption("Errands"))
                           .Replace("[pets]", GetTranslatedOption("Pets"))
                           .Replace("[lge]", GetTranslatedOption("Luggage"))
                           .Replace("[ccpay]", GetTranslatedOption("CardPayment"))
                           .Replace("[c cab]", GetTranslatedOption("JumpstartCables"));
        }

        /// <summary>
        /// Unknown option keys, including server values not listed here, get the generic
        /// extra-option label and never throw.
        /// </summary>
        private static string GetTranslatedOption(string option)
        {
            return option switch
            {
                "Transport" => "Transport marfă",
                "Shopping" => "Cumpărături",
                "Errands" => "Comision",
                "Pets" => "Animal de companie",
                "Luggage" => "Bagaje",
                "CardPayment" => "Plată cu cardul",
                "JumpstartCables" => "Cabluri",
                _ => "Opțiune suplimentară",
            };
        }
    }
}
