// Stand-in of the library Xamarin.Essentials: MainThread (runs code on the device's main thread).
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Runs the action at once when already on the main thread, else posts it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (StandIn.Device.IsMainThread)
                action();
            else
                StandIn.Device.Post(action);
        }
    }
}
