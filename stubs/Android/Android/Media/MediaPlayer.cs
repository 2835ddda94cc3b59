// Stand-in of the device: Android.Media.MediaPlayer (the phone's speaker plays the app's raw sounds; each start is written to the device output).
using System;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly string _name;
        private bool _released;

        private MediaPlayer(string name)
        {
            _name = name;
        }

        /// <summary>A player for the raw resource, or null when the resource cannot be opened.</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            string name;
            try
            {
                name = context.Resources.GetResourceEntryName(resid);
            }
            catch (Exception)
            {
                name = null;
            }
            if (string.IsNullOrEmpty(name) || !RawFileExists(name))
            {
                StandIn.Device.Report("log", $"W/MediaPlayer: create failed: raw resource 0x{resid:x8}{(name == null ? "" : " (" + name + ")")} not found");
                return null;
            }
            return new MediaPlayer(name);
        }

        private static bool RawFileExists(string name)
        {
            var folder = Path.Combine(StandIn.Device.AppFolder, "Resources", "raw");
            return Directory.Exists(folder) && Directory.EnumerateFiles(folder, name + ".*").Any();
        }

        /// <summary>Raised on the main thread when the sound has played to its end.</summary>
        public event EventHandler Completion;

        /// <summary>Plays the sound from the start: reported as <c>sound: &lt;raw name&gt;</c>; it ends at once.</summary>
        public void Start()
        {
            if (_released)
                throw new Java.Lang.IllegalStateException("start called on a released MediaPlayer");
            StandIn.Device.Report("sound", _name);
            StandIn.Device.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Release()
        {
            _released = true;
        }

        public override void Dispose()
        {
            Release();
            base.Dispose();
        }
    }
}
