// Stand-in of the library Xamarin.Essentials: Preferences (the app's default shared preferences file, shared with AndroidX PreferenceManager).
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        public static bool Get(string key, bool defaultValue)
        {
            return StandIn.Device.DefaultPreferences.GetBoolean(key, defaultValue);
        }
    }
}
