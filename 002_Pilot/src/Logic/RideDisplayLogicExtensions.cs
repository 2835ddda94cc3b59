/*
 * Chooses ride card background colors. The order overloads pass their fields to the string-based
 * helpers.
 */
using Android.Graphics;
using Pilot.Logic.Models;

namespace Pilot.Logic
{
    public static class RideDisplayLogicExtensions
    {
        public static Color GetBackgroundColor(this OrderData orderData)
        {
            return GetBackgroundColor(orderData.InitiatorType, orderData.InStation);
        }

        public static Color GetDismissedBackgroundColor(this OrderData orderData)
        {
            return GetDismissedBackgroundColor(orderData.ConfirmationMessage, orderData.AckReceived, orderData.AckResolution);
        }

        public static Color GetBackgroundColor(this string initiatorType, bool inStation)
        {
            // Any initiator other than "dispatch-operator" gets yellow, whatever InStation says.
            if (initiatorType != "dispatch-operator")
                return Color.Yellow;

            if (inStation)
                return Color.White;
            else return Color.LightBlue;
        }

        public static Color GetDismissedBackgroundColor(string confirmationMessage, bool ackReceived, bool ackResolution)
        {
            // Gray appears only when there is no confirmation message and either no
            // acknowledgement arrived or the acknowledgement was positive. Otherwise the card is
            // red. For example, an acknowledgement received with a negative resolution gives red.
            if (string.IsNullOrWhiteSpace(confirmationMessage) && (!ackReceived || ackResolution))
                return Color.LightGray;
            return Color.Red;
        }
    }
}
