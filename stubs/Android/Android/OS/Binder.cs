// Stand-in of the device: Android.OS.IBinder and Binder, the handle a bound service gives its clients (same process: the object itself).
namespace Android.OS
{
    public interface IBinder : Java.Lang.IJavaObject
    {
    }

    /// <summary>Base of a service's local binder; a client casts the IBinder it receives back to the app's subclass.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder()
        {
        }
    }
}
