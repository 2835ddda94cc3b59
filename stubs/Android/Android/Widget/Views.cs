// Stand-in of the device: Android.Widget plain views and layouts — ImageView, ImageButton, ProgressBar, Space,
// FrameLayout, LinearLayout, RelativeLayout, ScrollView and their layout parameters.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Android.Content.Res.Resources.App.GetDrawable(resId, null);

        internal override void ScreenMarks(List<string> marks)
        {
            if (Drawable is BitmapDrawable b && b.Bitmap != null)
                marks.Add($"image {b.Bitmap.Width}x{b.Bitmap.Height}" + (b.Bitmap.DarkPixels > 0 ? " drawn" : " blank"));
            else if (Drawable?.ScreenName != null)
                marks.Add("image " + Drawable.ScreenName);
            base.ScreenMarks(marks);
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "src" || name == "srcCompat")
            {
                if (Android.Content.Res.ResourceTable.Reference(value) is int res) SetImageResource(res);
                return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Background = new DefaultBackground();
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        /// <summary>
        /// Any value is kept here, whereas Android's ProgressBar clamps progress to its range and
        /// ignores it while indeterminate.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;

        internal override void ScreenMarks(List<string> marks)
        {
            if (!Indeterminate) marks.Add($"progress {Progress}/{Max}");
            base.ScreenMarks(marks);
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            switch (name)
            {
                case "indeterminate":
                    Indeterminate = value != "false";
                    return true;
                case "progress":
                    // A progress attribute also makes the bar determinate here, which Android's
                    // ProgressBar does not do.
                    if (int.TryParse(value, out var p)) { Progress = p; Indeterminate = false; }
                    return true;
                case "max":
                    if (int.TryParse(value, out var m)) Max = m;
                    return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }

    /// <summary>Empty space (shows nothing).</summary>
    public sealed class Space : View
    {
        public Space(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "orientation")
            {
                Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                return true;
            }
            return base.ApplyAttribute(name, value);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        protected RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}
