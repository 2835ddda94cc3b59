// Stand-in of the device: Android.Text — spannable text with colour spans, TextUtils.TruncateAt, and the text-change event arguments.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    /// <summary>Text with spans (e.g. a red part) over ranges of it.</summary>
    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string _text;
        private readonly List<(object Span, int Start, int End, SpanTypes Flags)> _spans = new List<(object, int, int, SpanTypes)>();

        public SpannableString(string source)
        {
            _text = source ?? string.Empty;
        }

        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString())
        {
        }

        public int Length() => _text.Length;
        public char CharAt(int index) => _text[index];

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Every bad range throws RuntimeException with the "ends beyond length" message here,
            // where Android throws IndexOutOfBoundsException and words the message by the fault.
            if (start < 0 || end > _text.Length || start > end)
                throw new Java.Lang.RuntimeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
            // Setting a span object already attached adds a second entry here, where Android moves
            // the existing span to the new range and flags.
            _spans.Add((what, start, end, flags));
        }

        /// <summary>The text with its coloured parts marked for the screen, e.g. "abc {Red:def}".</summary>
        internal string ScreenText
        {
            get
            {
                var colored = _spans.Find(s => s.Span is Style.ForegroundColorSpan);
                if (colored.Span is Style.ForegroundColorSpan span && colored.End > colored.Start)
                    return _text.Substring(0, colored.Start) + "{" + Android.Graphics.Color.Name(span.ForegroundColor) + ":"
                        + _text.Substring(colored.Start, colored.End - colored.Start) + "}" + _text.Substring(colored.End);
                return _text;
            }
        }

        public override string ToString() => _text;
    }

    [Flags]
    public enum SpanTypes
    {
        Composing = 256,
        ExclusiveExclusive = 33,
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveInclusive = 34,
    }

    public static class TextUtils
    {
        /// <summary>Where a text that does not fit is cut.</summary>
        public sealed class TruncateAt : Java.Lang.Object
        {
            private readonly string _name;
            private TruncateAt(string name) { _name = name; }
            public static TruncateAt Start { get; } = new TruncateAt("start");
            public static TruncateAt End { get; } = new TruncateAt("end");
            public override string ToString() => _name;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color color)
        {
            ForegroundColor = color;
        }

        public int ForegroundColor { get; }
    }
}
