// Stand-in of the device: the window manager (IWindowManager, WindowManagerLayoutParams and its enums) that puts the app's overlay windows on the screen.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    /// <summary>
    /// DeviceWindowManager keeps the added views in a set, so adding a view twice, or updating or
    /// removing one it lacks, throws as Android does.
    /// </summary>
    public interface IWindowManager : Java.Lang.IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Android.Graphics.Format format)
            : base(w, h)
        {
            Type = type;
            Flags = flags;
            Format = format;
        }

        public WindowManagerTypes Type { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public Android.Graphics.Format Format { get; set; }
        /// <summary>Where on the screen the window sits (Top or Bottom for the ride card).</summary>
        public GravityFlags Gravity { get; set; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8,
        KeepScreenOn = 128,
    }

    public enum WindowManagerTypes
    {
        Phone = 2002,
        ApplicationOverlay = 2038,
    }

    /// <summary>Thrown when a window cannot be added, e.g. an overlay without the draw-over-apps permission.</summary>
    public class WindowManagerBadTokenException : Java.Lang.RuntimeException
    {
        public WindowManagerBadTokenException(string message) : base(message)
        {
        }
    }

    /// <summary>The device's window manager: overlay windows go on the device's window list above the activity.</summary>
    internal sealed class DeviceWindowManager : Java.Lang.Object, IWindowManager
    {
        public static readonly DeviceWindowManager Instance = new DeviceWindowManager();
        private readonly HashSet<View> _views = new HashSet<View>();

        private DeviceWindowManager()
        {
        }

        public void AddView(View view, ViewGroup.LayoutParams @params)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            // Any LayoutParams is accepted here, and only overlay types are checked against the
            // device's permission flag, whereas Android throws IllegalArgumentException unless the
            // params are WindowManager.LayoutParams.
            var overlay = @params is WindowManagerLayoutParams wp && (wp.Type == WindowManagerTypes.ApplicationOverlay || wp.Type == WindowManagerTypes.Phone);
            if (overlay && !StandIn.Device.OverlayAllowed)
                throw new WindowManagerBadTokenException($"Unable to add window -- permission denied for window type {(int)((WindowManagerLayoutParams)@params).Type}");
            lock (_views)
            {
                if (!_views.Add(view))
                    throw new Java.Lang.IllegalStateException($"View {view} has already been added to the window manager.");
            }
            view.LayoutParameters = @params;
            StandIn.Device.AddWindow(view, "overlay");
        }

        public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params)
        {
            lock (_views)
            {
                if (!_views.Contains(view))
                    throw new Java.Lang.IllegalArgumentException($"View={view} not attached to window manager");
            }
            view.LayoutParameters = @params;
        }

        public void RemoveView(View view)
        {
            lock (_views)
            {
                if (!_views.Remove(view))
                    throw new Java.Lang.IllegalArgumentException($"View={view} not attached to window manager");
            }
            StandIn.Device.RemoveWindow(view);
        }
    }
}
