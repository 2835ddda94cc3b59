// Stand-in of the device: the phone's own state and controls, set from outside (the start program
// and the tests), and the output of what the phone shows or hands on (toasts, sounds, intents).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace StandIn
{
    public static partial class Device
    {
        /// <summary>Folder that holds the app's private data (shared preferences, files, cache).</summary>
        public static string DataDir { get; set; }

        /// <summary>The app's assembly (the "APK"): its Resource class, layouts and manifest.</summary>
        public static Assembly App { get; set; }

        /// <summary>Android API level reported by Build.VERSION.SdkInt.</summary>
        public static int SdkInt { get; set; } = 33;

        // ---- device state set from outside; the events are raised on the main thread ----

        private static bool _networkOn = true;
        private static bool _gpsOn = true;
        private static (double Lat, double Lon)? _location;

        /// <summary>Mobile data / Wi-Fi: when off the app's requests fail as in airplane mode.</summary>
        public static bool NetworkOn
        {
            get => _networkOn;
            set { if (_networkOn == value) return; _networkOn = value; Android.Net.AirplaneMode.Apply(); Raise(() => NetworkChanged); }
        }
        public static event Action NetworkChanged;

        /// <summary>The GPS location provider switched on in the phone's settings.</summary>
        public static bool GpsOn
        {
            get => _gpsOn;
            set { if (_gpsOn == value) return; _gpsOn = value; Raise(() => GpsChanged); }
        }
        public static event Action GpsChanged;

        /// <summary>The phone's last position fix (null before the first).</summary>
        public static (double Lat, double Lon)? Location => _location;
        public static event Action LocationChanged;

        /// <summary>A new position fix from the GPS.</summary>
        public static void SetLocation(double lat, double lon)
        {
            _location = (lat, lon);
            Raise(() => LocationChanged);
        }

        /// <summary>The "display over other apps" permission.</summary>
        public static bool OverlayAllowed { get; set; }

        /// <summary>Google Play services installed and up to date.</summary>
        public static bool PlayServices { get; set; } = true;

        private static void Raise(Func<Action> handlers)
        {
            if (_mainThread is null) return;   // before Boot: nobody listens yet
            Post(() => handlers()?.Invoke());
        }

        // ---- output ----

        /// <summary>Records what the phone shows or hands on: kind is toast, sound, intent, permission, dialog, activity, log or crash.</summary>
        public static void Report(string kind, string text)
        {
            lock (Events)
            {
                Events.Add($"{kind}: {text}");
            }
        }

        private static readonly List<string> Events = new List<string>();

        /// <summary>Returns and clears what happened since the last call.</summary>
        public static IReadOnlyList<string> TakeEvents()
        {
            lock (Events)
            {
                var taken = Events.ToArray();
                Events.Clear();
                return taken;
            }
        }
    }
}
