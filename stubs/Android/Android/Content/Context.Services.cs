// Stand-in of the device: the Context members that reach the device's services (starting, stopping and binding the app's services; the system services that are not views).
using System;

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual ComponentName StartService(Intent service) => Android.App.ServiceManager.Start(service);
        public virtual bool StopService(Intent service) => Android.App.ServiceManager.Stop(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Android.App.ServiceManager.Bind(service, conn);
        public virtual void UnbindService(IServiceConnection conn) => Android.App.ServiceManager.Unbind(conn);

        /// <summary>The device services that are not views: location, window, phone, activity; null for others.</summary>
        internal Java.Lang.Object GetDeviceService(string name) => name switch
        {
            LocationService => Android.Locations.LocationManager.Device,
            WindowService => Android.Views.DeviceWindowManager.Instance,
            TelephonyService => Android.Telephony.TelephonyManager.Device,
            ActivityService => Android.App.ActivityManager.Device,
            _ => null,
        };
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
    }

    public interface IServiceConnection : Java.Lang.IJavaObject
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }
}
