// Stand-in of the device: Toast, a short message the phone shows (written to the device output as "toast: …").
namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration) { Text = text; Duration = duration; }

        public string Text { get; private set; }
        public ToastLength Duration { get; set; }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text, duration);
        public static Toast MakeText(Android.Content.Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId), duration);
        public static Toast MakeText(Android.Content.Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(text?.ToString(), duration);

        /// <summary>
        /// Only reports the text to the device output, and Duration goes unused.
        /// </summary>
        public virtual void Show() => StandIn.Device.Report("toast", Text);
        public virtual void Cancel() { }
    }
}
