// Stand-in of the device: Activity (lifecycle driven by StandIn.Device in Android's order), its
// window and content view, and the Application context.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        private Window _window;

        public Activity() { }

        /// <summary>Where the activity is in its lifecycle (driven by the device).</summary>
        internal ActivityState LifecycleState { get; private set; } = ActivityState.Initialized;
        /// <summary>OnSaveInstanceState ran and the activity has not started again: fragment commits would lose state.</summary>
        internal bool StateSaved { get; private set; }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => LifecycleState == ActivityState.Destroyed;
        public virtual Window Window => _window ??= new Window(this);
        /// <summary>The view in the window that has the focus (a text field being typed into), or null.</summary>
        public virtual View CurrentFocus => Focused(Window.DecorView);

        private static View Focused(View view)
        {
            if (view.IsFocused) return view;
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    var found = Focused(group.GetChildAt(i));
                    if (found != null) return found;
                }
            }
            return null;
        }
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public virtual Android.App.Application Application => (Android.App.Application)Android.App.Application.Context;
        public string Title { get; set; }

        // ---- lifecycle, overridden by the app ----
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        /// <summary>Default Back: the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => StandIn.Device.Finish(this);

        // ---- driven by the device (and by subclasses in this assembly for their bookkeeping) ----
        internal void PerformCreate(Bundle saved) { OnCreate(saved); LifecycleState = ActivityState.Created; OnStateChanged(); }
        internal void PerformPostCreate(Bundle saved) => OnPostCreate(saved);
        internal void PerformRestart() { StateSaved = false; OnRestart(); }
        internal void PerformStart() { StateSaved = false; OnStart(); LifecycleState = ActivityState.Started; OnStateChanged(); }
        internal void PerformResume() { StateSaved = false; OnResume(); LifecycleState = ActivityState.Resumed; OnStateChanged(); OnPostResume(); }
        internal void PerformPause() { if (LifecycleState != ActivityState.Resumed) return; LifecycleState = ActivityState.Started; OnStateChanged(); OnPause(); }
        internal void PerformSaveInstanceState(Bundle outState) { OnSaveInstanceState(outState); StateSaved = true; }
        internal void PerformStop() { if (LifecycleState != ActivityState.Started) return; LifecycleState = ActivityState.Created; OnStateChanged(); OnStop(); }
        internal void PerformDestroy() { LifecycleState = ActivityState.Destroyed; OnStateChanged(); OnDestroy(); }
        internal void DeliverNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }

        /// <summary>Subclasses follow the activity's state (lifecycle owners, fragments).</summary>
        internal virtual void OnStateChanged() { }

        // ---- content ----
        public virtual void SetContentView(int layoutResID)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, decor, true);
        }

        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }

        public virtual View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>Inline on the main thread, posted from any other.</summary>
        public void RunOnUiThread(Action action)
        {
            if (StandIn.Device.IsMainThread) action();
            else StandIn.Device.Post(action);
        }

        /// <summary>The options menu is the AndroidX menu host's (ComponentActivity).</summary>
        public virtual void InvalidateOptionsMenu() { }

        public virtual void RequestPermissions(string[] permissions, int requestCode) => StandIn.Device.RequestPermissions(this, permissions, requestCode);
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Destroyed,
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application context of the running app.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }
}

namespace Android.Views
{
    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
    }

    /// <summary>The activity's window: flags and the decor view that holds the content.</summary>
    public class Window : Java.Lang.Object
    {
        private View _decor;

        internal Window(Android.App.Activity activity) { Activity = activity; }

        internal Android.App.Activity Activity { get; }
        internal WindowManagerFlags Flags { get; private set; }

        public virtual View DecorView => _decor ??= new Android.Widget.FrameLayout(Activity);

        public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }
}
