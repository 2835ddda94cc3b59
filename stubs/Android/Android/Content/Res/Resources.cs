// Stand-in of the device: Android.Content.Res.Resources — the app's strings, colours and drawables by the ids of its Resource class.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Resources()
        {
        }

        /// <summary>The running app's resources.</summary>
        internal static Resources App => StandIn.Device.AppResources;

        public virtual string GetString(int id)
        {
            var (kind, name) = Require(id);
            if (kind != "string") throw new NotFoundException($"Resource ID #0x{id:x} is a {kind}, not a string");
            return ResourceTable.GetStringValue(name) ?? throw new NotFoundException($"String resource ID #0x{id:x} ({name}) has no value in Resources/values");
        }

        [Obsolete("deprecated")]
        public virtual Drawable GetDrawable(int id) => GetDrawable(id, null);

        /// <summary>A colour resource gives a ColorDrawable; a drawable or mipmap resource a drawable named after it.</summary>
        public virtual Drawable GetDrawable(int id, Theme theme)
        {
            var (kind, name) = Require(id);
            switch (kind)
            {
                case "color":
                    return new ColorDrawable(new Color(ResourceTable.ResolveColor(id)), ResourceTable.RefName(id));
                case "drawable":
                case "mipmap":
                    return new Drawable(ResourceTable.RefName(id));
                default:
                    throw new NotFoundException($"Resource ID #0x{id:x} ({kind}/{name}) is not a drawable");
            }
        }

        /// <summary>The entry name alone, e.g. bell for Resource.Raw.bell.</summary>
        public virtual string GetResourceEntryName(int resid) => Require(resid).Name;

        private static (string Kind, string Name) Require(int id)
        {
            var entry = ResourceTable.Lookup(id);
            if (entry is null) throw new NotFoundException($"Resource ID #0x{id:x}");
            return entry.Value;
        }

        public class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException()
            {
            }

            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>Colours for states; only the default colour is kept.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int defaultColor)
        {
            DefaultColor = defaultColor;
        }

        public int DefaultColor { get; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The screen's orientation in a configuration.</summary>
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }
}
