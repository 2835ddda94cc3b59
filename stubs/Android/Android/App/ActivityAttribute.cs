// Stand-in of the device: the [Activity] attribute (the manifest entry of an activity class).
using System;

namespace Android.App
{
    /// <summary>Marks an activity class; MainLauncher = true is the one the phone's launcher icon starts.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool ResizeableActivity { get; set; }
        public bool SupportsPictureInPicture { get; set; }
        public bool ShowForAllUsers { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }
}

namespace Android.Views
{
    /// <summary>How the window reacts to the soft keyboard (only named in [Activity]).</summary>
    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }
}
