// Stand-in of the device: Android.Views.MotionEvent, a touch of the device's screen (made by the device input).
using System;

namespace Android.Views
{
    /// <summary>
    /// A touch at raw screen coordinates. Here GetX returns RawX, while in Android it gives x
    /// relative to the view that receives the event.
    /// </summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y, long downTime, long eventTime)
        {
            Action = action;
            RawX = x;
            RawY = y;
            DownTime = downTime;
            EventTime = eventTime;
        }

        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        public float GetX() => RawX;

        internal static MotionEvent Make(MotionEventActions action, float x, float y, long downTime) =>
            new MotionEvent(action, x, y, downTime, Environment.TickCount64);

        public override string ToString() => $"MotionEvent {{ action={Action}, x={RawX}, y={RawY} }}";
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        Mask = 255,
    }
}
