// Stand-in of the device: Android.Graphics.Color, an ARGB colour value with the named colours and conversions the app uses.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }
        public Color(int r, int g, int b) : this(255, r, g, b, true) { }
        public Color(int r, int g, int b, int a) : this(a, r, g, b, true) { }
        public Color(byte r, byte g, byte b, byte a) : this(a, r, g, b, true) { }

        private Color(int a, int r, int g, int b, bool _)
        {
            _argb = unchecked(((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff));
        }

        public int ToArgb() => _argb;

        /// <summary>#RRGGBB, #AARRGGBB or a colour name (red, blue, green, black, white, gray, grey, lightgray, darkgray, cyan, magenta, yellow, transparent…).</summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString)) throw new Java.Lang.IllegalArgumentException("Unknown color");
            if (colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                {
                    if (hex.Length == 6) v |= 0xff000000;
                    return new Color(unchecked((int)v));
                }
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            if (ParseNames.TryGetValue(colorString.ToLowerInvariant(), out var named)) return named;
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        /// <summary>
        /// The name "transparent" parses to 0 in this stub, while Android's parseColor has no such
        /// name and throws IllegalArgumentException for it.
        /// </summary>
        private static readonly Dictionary<string, Color> ParseNames = new Dictionary<string, Color>
        {
            ["black"] = new Color(unchecked((int)0xFF000000)),
            ["darkgray"] = new Color(unchecked((int)0xFF444444)),
            ["gray"] = new Color(unchecked((int)0xFF888888)),
            ["lightgray"] = new Color(unchecked((int)0xFFCCCCCC)),
            ["white"] = new Color(unchecked((int)0xFFFFFFFF)),
            ["red"] = new Color(unchecked((int)0xFFFF0000)),
            ["green"] = new Color(unchecked((int)0xFF00FF00)),
            ["blue"] = new Color(unchecked((int)0xFF0000FF)),
            ["yellow"] = new Color(unchecked((int)0xFFFFFF00)),
            ["cyan"] = new Color(unchecked((int)0xFF00FFFF)),
            ["magenta"] = new Color(unchecked((int)0xFFFF00FF)),
            ["aqua"] = new Color(unchecked((int)0xFF00FFFF)),
            ["fuchsia"] = new Color(unchecked((int)0xFFFF00FF)),
            ["darkgrey"] = new Color(unchecked((int)0xFF444444)),
            ["grey"] = new Color(unchecked((int)0xFF888888)),
            ["lightgrey"] = new Color(unchecked((int)0xFFCCCCCC)),
            ["lime"] = new Color(unchecked((int)0xFF00FF00)),
            ["maroon"] = new Color(unchecked((int)0xFF800000)),
            ["navy"] = new Color(unchecked((int)0xFF000080)),
            ["olive"] = new Color(unchecked((int)0xFF808000)),
            ["purple"] = new Color(unchecked((int)0xFF800080)),
            ["silver"] = new Color(unchecked((int)0xFFC0C0C0)),
            ["teal"] = new Color(unchecked((int)0xFF008080)),
            ["transparent"] = new Color(0),
        };

        // The named colours of the bindings (the .NET known colours).
        public static Color Transparent => new Color(0x00FFFFFF);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color LightBlue => new Color(unchecked((int)0xFFADD8E6));
        public static Color Pink => new Color(unchecked((int)0xFFFFC0CB));

        public static implicit operator int(Color color) => color._argb;

        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;
        public bool Equals(Color other) => _argb == other._argb;
        public override bool Equals(object obj) => obj is Color c && c._argb == _argb;
        public override int GetHashCode() => _argb;

        private static readonly (string Name, Color Color)[] Known =
        {
            ("Black", Black), ("White", White), ("Red", Red), ("Green", Green), ("Blue", Blue), ("Yellow", Yellow),
            ("Orange", Orange), ("Gray", Gray), ("DarkGray", DarkGray), ("LightGray", LightGray), ("LightBlue", LightBlue),
            ("Pink", Pink), ("Transparent", Transparent),
        };

        /// <summary>The colour as the screen prints it: a known name, else #AARRGGBB.</summary>
        internal static string Name(int argb)
        {
            foreach (var (name, color) in Known)
                if (color._argb == argb) return name;
            if (argb == 0) return "Transparent";
            return "#" + ((uint)argb).ToString("X8", CultureInfo.InvariantCulture);
        }

        public override string ToString() => Name(_argb);
    }
}
