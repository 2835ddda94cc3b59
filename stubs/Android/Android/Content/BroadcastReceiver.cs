// Stand-in of the device: Android.Content.BroadcastReceiver, the app's handler of broadcast intents.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>Called on the main thread with each broadcast whose action matches a filter the receiver was registered with.</summary>
        public abstract void OnReceive(Context context, Intent intent);
    }
}
