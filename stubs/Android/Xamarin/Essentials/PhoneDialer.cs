// Stand-in of the library Xamarin.Essentials: PhoneDialer (hands a number to the phone's dialer app) and FeatureNotSupportedException.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        /// <summary>Opens the dialer with the number: the DIAL intent the phone hands to its dialer app (reported as an intent).</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            var intent = new global::Android.Content.Intent("android.intent.action.DIAL", global::Android.Net.Uri.Parse("tel:" + number));
            global::Android.App.Application.Context.StartActivity(intent);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
