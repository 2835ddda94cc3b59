// Stand-in of the device: Looper and Handler, the main thread's message queue (StandIn.Device's looper).
using System;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private Looper() { }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }

        public bool Post(Action action) { StandIn.Device.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);
        public bool PostDelayed(Action action, long delayMillis) { StandIn.Device.PostDelayed(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);
    }
}
