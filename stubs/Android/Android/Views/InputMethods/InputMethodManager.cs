// Stand-in of the device: Android.Views.InputMethods.InputMethodManager — the soft keyboard (shown or hidden; nothing to type on).
using System;

namespace Android.Views.InputMethods
{
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        private InputMethodManager()
        {
        }

        /// <summary>Whether the keyboard is up (the device input shows it when text is typed into a field).</summary>
        internal static bool KeyboardShown { get; set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var was = KeyboardShown;
            KeyboardShown = false;
            return was;
        }
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }
}
