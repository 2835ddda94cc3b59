// Stand-in of the device: Android.Content.IntentFilter (the actions a receiver listens for).
namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly string _action;

        public IntentFilter(string action)
        {
            _action = action;
        }

        /// <summary>A broadcast matches when its action is the filter's action.</summary>
        internal bool Matches(Intent intent) => intent?.Action != null && intent.Action == _action;

        public override string ToString() => "IntentFilter " + _action;
    }
}
