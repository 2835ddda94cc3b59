// Stand-in of the device: AndroidX CardView — a frame with a card background colour.
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace AndroidX.CardView.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        private int _cardColor = unchecked((int)0xFFFFFFFF);
        private bool _colorSet;

        public CardView(Context context) : base(context)
        {
        }

        public void SetCardBackgroundColor(int color)
        {
            _cardColor = color;
            _colorSet = true;
        }

        public ColorStateList CardBackgroundColor => new ColorStateList(_cardColor);

        internal override void ScreenMarks(List<string> marks)
        {
            if (_colorSet) marks.Add("card " + Color.Name(_cardColor));
            base.ScreenMarks(marks);
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "cardBackgroundColor")
            {
                // A theme reference such as ?attr/ keeps the old colour here yet marks it set;
                // CardView resolves it through the theme.
                _cardColor = value.StartsWith("#") || value.StartsWith("@color/") || value.StartsWith("@android:color/")
                    ? Android.Content.Res.ResourceTable.ResolveColorValue(value, 0) : _cardColor;
                _colorSet = true;
                return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }
}
