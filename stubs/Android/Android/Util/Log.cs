// Stand-in of the device: Android.Util.Log (logcat), written to the device output as "log: I/tag: message".
namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg) => Write('I', tag, msg);

        private static int Write(char level, string tag, string msg)
        {
            StandIn.Device.Report("log", $"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }

    /// <summary>The XML attributes a view is inflated with (the inflater passes none here).</summary>
    public interface IAttributeSet : Java.Lang.IJavaObject
    {
    }
}
