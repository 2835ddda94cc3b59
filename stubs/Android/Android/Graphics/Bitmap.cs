// Stand-in of the device: Android.Graphics bitmaps, canvas and paint — pixels kept in memory, JPEG written as a plain image file.
using System;
using System.IO;

namespace Android.Graphics
{
    /// <summary>An ARGB image in memory (the QR code of the activation screen).</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly int[] _pixels;

        private Bitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            Width = width;
            Height = height;
            GetConfig = config;
            _pixels = new int[width * height];
        }

        public int Width { get; }
        public int Height { get; }
        internal Config GetConfig { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config);

        /// <summary>Copies pixels[offset + row * stride + col] into the rectangle (x, y, width, height).</summary>
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            if (pixels == null) throw new ArgumentNullException(nameof(pixels));
            if (x < 0 || y < 0 || x + width > Width || y + height > Height)
                throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height <= bitmap.height()");
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    _pixels[(y + row) * Width + x + col] = pixels[offset + row * stride + col];
        }

        /// <summary>Writes the image to the stream. There is no JPEG/PNG encoder here: every format is written as a binary PPM (P6) image.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            var header = System.Text.Encoding.ASCII.GetBytes($"P6\n{Width} {Height}\n255\n");
            stream.Write(header, 0, header.Length);
            var rgb = new byte[Width * Height * 3];
            for (int i = 0; i < _pixels.Length; i++)
            {
                rgb[i * 3] = (byte)(_pixels[i] >> 16);
                rgb[i * 3 + 1] = (byte)(_pixels[i] >> 8);
                rgb[i * 3 + 2] = (byte)_pixels[i];
            }
            stream.Write(rgb, 0, rgb.Length);
            return true;
        }

        /// <summary>How many pixels are dark (for the screen: a QR code shows as a pattern, a blank image as none).</summary>
        internal int DarkPixels
        {
            get
            {
                int n = 0;
                foreach (var p in _pixels)
                    if (((p >> 16) & 0xff) + ((p >> 8) & 0xff) + (p & 0xff) < 384 && ((p >> 24) & 0xff) > 0) n++;
                return n;
            }
        }

        public sealed class Config : Java.Lang.Object
        {
            private readonly string _name;
            private Config(string name) { _name = name; }
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public override string ToString() => _name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string _name;
            private CompressFormat(string name) { _name = name; }
            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public override string ToString() => _name;
        }
    }

    /// <summary>What the app draws on (ItemTouchHelper callbacks receive one); drawing is not kept.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Color Color { get; set; }
    }
}
