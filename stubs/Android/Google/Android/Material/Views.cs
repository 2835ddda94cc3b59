// Stand-in of the device: Material views — ShapeableImageView (stroke), Slider and RangeSlider (values), TabLayout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Google.Android.Material.ImageView
{
    public class ShapeableImageView : global::Android.Widget.ImageView
    {
        private float? _stroke;

        public ShapeableImageView(Context context) : base(context)
        {
        }

        public float StrokeWidth
        {
            get => _stroke ?? 0f;
            set => _stroke = value;
        }

        internal override void ScreenMarks(List<string> marks)
        {
            base.ScreenMarks(marks);
            if (_stroke.HasValue) marks.Add("stroke " + _stroke.Value.ToString("0.#", CultureInfo.InvariantCulture));
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "strokeWidth")
            {
                // The unit suffix is cut off and the number kept as it is, so "2dp" gives a
                // StrokeWidth of 2 on any screen, unlike Material, where a dimension attribute is
                // converted to pixels for the screen density.
                if (float.TryParse(value.TrimEnd('d', 'p', 'x', 's'), NumberStyles.Float, CultureInfo.InvariantCulture, out var w)) _stroke = w;
                return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }
}

namespace Google.Android.Material.Slider
{
    /// <summary>What sliders share: range and step (from the layout's app:valueFrom, app:valueTo, app:stepSize).</summary>
    public abstract class BaseSlider : View
    {
        protected BaseSlider(Context context) : base(context)
        {
        }

        public float ValueFrom { get; set; }
        public float ValueTo { get; set; } = 1f;
        public float StepSize { get; set; }

        internal abstract void Slide(float[] values);

        protected void Check(float v)
        {
            if (v < ValueFrom || v > ValueTo)
                throw new ArgumentException($"value {v.ToString(CultureInfo.InvariantCulture)} is outside {ValueFrom.ToString(CultureInfo.InvariantCulture)}..{ValueTo.ToString(CultureInfo.InvariantCulture)}");
        }

        internal static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        internal override bool ApplyAttribute(string name, string value)
        {
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f);
            switch (name)
            {
                case "valueFrom": ValueFrom = f; return true;
                case "valueTo": ValueTo = f; return true;
                case "stepSize": StepSize = f; return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }

    public class Slider : BaseSlider
    {
        public Slider(Context context) : base(context)
        {
        }

        public float Value { get; set; }

        /// <summary>
        /// The values are checked against the range but are neither snapped to nor checked against
        /// StepSize, unlike a Material slider with a step size, whose thumb stops only on multiples
        /// of the step.
        /// </summary>
        internal override void Slide(float[] values)
        {
            Check(values[0]);
            Value = values[0];
        }

        internal override void ScreenMarks(List<string> marks)
        {
            marks.Add("value " + F(Value) + $" of {F(ValueFrom)}..{F(ValueTo)}");
            base.ScreenMarks(marks);
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            if (name == "value")
            {
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) Value = f;
                return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }

    /// <summary>A slider with several thumbs; Values in the order set.</summary>
    public class RangeSlider : BaseSlider
    {
        private List<Java.Lang.Float> _values = new List<Java.Lang.Float>();

        public RangeSlider(Context context) : base(context)
        {
        }

        /// <summary>
        /// Values and SetValues keep the order given and accept an empty list, unlike Material's
        /// RangeSlider, which sorts the values and throws when none are set.
        /// </summary>
        public IList<Java.Lang.Float> Values
        {
            get => _values.ToList();
            set => _values = value?.ToList() ?? new List<Java.Lang.Float>();
        }

        public void SetValues(params Java.Lang.Float[] values) => _values = values?.ToList() ?? new List<Java.Lang.Float>();

        internal override void Slide(float[] values)
        {
            if (values.Length != _values.Count && _values.Count > 0)
                throw new ArgumentException($"this slider has {_values.Count} thumbs");
            foreach (var v in values) Check(v);
            _values = values.Select(v => new Java.Lang.Float(v)).ToList();
        }

        internal override void ScreenMarks(List<string> marks)
        {
            marks.Add((_values.Count == 0 ? "no values" : "values " + string.Join(", ", _values.Select(v => F(v.FloatValue())))) + $" of {F(ValueFrom)}..{F(ValueTo)}");
            base.ScreenMarks(marks);
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>A row of tabs (the app imports the namespace only).</summary>
    public class TabLayout : global::Android.Widget.FrameLayout
    {
        public TabLayout(Context context) : base(context)
        {
        }
    }
}
