// Stand-in of the device: AndroidX.Core.Graphics — blend-mode colour filters (the app tints its menu icon with SrcIn).
namespace AndroidX.Core.Graphics
{
    /// <summary>The blend modes (only the one the app names; no other static members, the app imports them all).</summary>
    public sealed class BlendModeCompat : Java.Lang.Object
    {
        private readonly string _name;
        private BlendModeCompat(string name) { _name = name; }
        public static BlendModeCompat SrcIn { get; } = new BlendModeCompat("SrcIn");
        public override string ToString() => _name;
    }

    public static class BlendModeColorFilterCompat
    {
        public static Android.Graphics.ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat blendModeCompat) =>
            new Android.Graphics.ColorFilter(color, blendModeCompat?.ToString());
    }
}
