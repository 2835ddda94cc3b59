// Stand-in of the device: Android.Widget text views — TextView, EditText, Button and the compound buttons (CheckBox, Switch).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;
        private Java.Lang.ICharSequence _formatted;

        public TextView(Context context) : base(context)
        {
        }

        public virtual string Text
        {
            get => _text;
            set => ChangeText(value, null);
        }

        /// <summary>The text as a char sequence (a SpannableString keeps its colours).</summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            get => _formatted ?? new Java.Lang.String(_text);
            set => ChangeText(value?.ToString(), value);
        }

        private void ChangeText(string value, Java.Lang.ICharSequence formatted)
        {
            var old = _text;
            _text = value ?? string.Empty;
            _formatted = formatted;
            // Fires only when the text differs, whereas Android's TextView notifies its watchers
            // on every SetText, even with the same text.
            if (old != _text) TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
        }

        /// <summary>
        /// The buffer type is ignored, and the text is stored plain either way.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(int resid) => Text = Android.Content.Res.Resources.App.GetString(resid);

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Hint { get; set; }

        private float? _textSize;
        /// <summary>Text size in sp (14 unless the layout or the app sets it).</summary>
        public float TextSize
        {
            // Reads back in sp with a fixed default of 14, whereas Android's getter returns pixels
            // and takes its default from the theme.
            get => _textSize ?? 14f;
            set => _textSize = value;
        }

        private int? _textColor;
        public void SetTextColor(Color color) => _textColor = color.ToArgb();

        public int Lines { get; private set; }
        public bool SingleLine { get; private set; }
        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;
        public void SetLines(int lines) => Lines = lines;
        public TextUtils.TruncateAt Ellipsize { get; set; }

        internal override string ScreenText => _formatted is SpannableString s ? s.ScreenText : _text;

        internal override void ScreenMarks(List<string> marks)
        {
            if (_text.Length == 0 && !string.IsNullOrEmpty(Hint)) marks.Add($"hint \"{Hint}\"");
            base.ScreenMarks(marks);
            if (_textColor.HasValue) marks.Add("color " + Color.Name(_textColor.Value));
            if (_textSize.HasValue) marks.Add("size " + _textSize.Value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture));
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            switch (name)
            {
                case "text":
                    Text = Android.Content.Res.ResourceTable.Text(value);
                    return true;
                case "hint":
                    Hint = Android.Content.Res.ResourceTable.Text(value);
                    return true;
                case "textSize":
                    // Unit letters are only trimmed, so 20px and 20dp are both stored as 20 sp,
                    // whereas Android converts each unit.
                    if (float.TryParse(value.TrimEnd('s', 'p', 'd', 'x', 'i', 't'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var size)) _textSize = size;
                    return true;
                case "textColor":
                    if (value.StartsWith("#") || value.StartsWith("@color/") || value.StartsWith("@android:color/"))
                        _textColor = Android.Content.Res.ResourceTable.ResolveColorValue(value, 0);
                    return true;
                case "singleLine":
                    SingleLine = value == "true";
                    return true;
                case "lines":
                case "maxLines":
                    if (int.TryParse(value, out var lines)) Lines = lines;
                    return true;
            }
            return base.ApplyAttribute(name, value);
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Background = new DefaultBackground();
        }
    }

    /// <summary>A button that is checked or not and flips on a tap.</summary>
    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal override bool HasClickHandlers => true;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        internal override void ScreenMarks(List<string> marks)
        {
            if (Checked) marks.Add("checked");
            base.ScreenMarks(marks);
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "checked")
            {
                _checked = value == "true";
                return true;
            }
            return base.ApplyAttribute(name, value);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    /// <summary>The background a button has until the app sets one; prints only once tinted.</summary>
    internal sealed class DefaultBackground : Drawable
    {
        internal override string ScreenName => Tint.HasValue ? "tint " + Color.Name(Tint.Value) : null;
    }
}
