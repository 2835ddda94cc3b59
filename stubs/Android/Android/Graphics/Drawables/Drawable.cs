// Stand-in of the device: Android.Graphics.Drawables — drawables as the app sets and tints them (no drawing).
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn: a resource drawable, a colour or a bitmap; keeps tint and colour filter.</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable()
        {
        }

        internal Drawable(string resourceName)
        {
            ResourceName = resourceName;
        }

        /// <summary>The resource it came from ("@drawable/x", "@color/x"), if any.</summary>
        internal string ResourceName { get; }
        internal int? Tint { get; private set; }
        public ColorFilter ColorFilter { get; private set; }

        public virtual void SetTint(int tintColor) => Tint = tintColor;
        public virtual void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        /// <summary>The drawable as the screen prints it.</summary>
        internal virtual string ScreenName
        {
            get
            {
                var name = ResourceName ?? "drawable";
                if (Tint.HasValue) name += " tint " + Color.Name(Tint.Value);
                if (ColorFilter != null) name += " filter " + ColorFilter;
                return name;
            }
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        internal ColorDrawable(Color color, string resourceName) : base(resourceName)
        {
            Color = color;
        }

        public Color Color { get; set; }

        internal override string ScreenName => (ResourceName != null ? ResourceName + " " : "") + Color.Name(Color.ToArgb())
            + (Tint.HasValue ? " tint " + Color.Name(Tint.Value) : "");
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        internal override string ScreenName => $"bitmap {Bitmap?.Width}x{Bitmap?.Height}";
    }
}

namespace Android.Graphics
{
    /// <summary>A colour filter (the app builds it with BlendModeColorFilterCompat).</summary>
    public class ColorFilter : Java.Lang.Object
    {
        public ColorFilter()
        {
        }

        internal ColorFilter(int color, string mode)
        {
            FilterColor = color;
            Mode = mode;
        }

        internal int FilterColor { get; }
        internal string Mode { get; }

        public override string ToString() => Mode == null ? "filter" : $"{Mode} {Color.Name(FilterColor)}";
    }

    public enum Format
    {
        Translucent = -3,
        Transparent = -2,
        Opaque = -1,
    }
}
