// Stand-in of the device: the phone's side of running the app — boot, launching the launcher
// activity, Home/Open/Back, the windows above the activity, runtime permissions, the app's manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace StandIn
{
    public static partial class Device
    {
        private static Activity _foreground;
        private static Activity _background;

        /// <summary>The activity on screen (null after Home, or when none runs).</summary>
        public static Activity ForegroundActivity => _foreground;

        /// <summary>Starts the main thread and creates the app's Application context.</summary>
        public static void Boot()
        {
            if (App is null) throw new InvalidOperationException("Device.App is not set");
            DataDir ??= Path.Combine(Path.GetTempPath(), "pilot-device");
            Directory.CreateDirectory(DataDir);
            StartLooper();
            RunOnMain(() =>
            {
                if (Application.Context is null)
                {
                    var app = new Application();
                    Application.Context = app;
                    app.OnCreate();
                }
            });
        }

        /// <summary>The class marked [Activity(MainLauncher = true)] in the app.</summary>
        public static Type LauncherActivity =>
            App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher))
            ?? throw new InvalidOperationException("the app has no [Activity(MainLauncher = true)] class");

        /// <summary>Taps the app's launcher icon: starts the launcher activity (or brings the running one to the front).</summary>
        public static Activity Launch()
        {
            if (Application.Context is null) Boot();
            return RunOnMain(() =>
            {
                if (_foreground != null) return _foreground;
                if (_background != null) { Open(); return _foreground; }
                var intent = new Intent(Intent.ActionMain);
                intent.Component = new ComponentName(PackageName, LauncherActivity.FullName);
                return StartActivityInstance(LauncherActivity, intent);
            });
        }

        private static Activity StartActivityInstance(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _foreground = activity;
            Guard(() => activity.PerformCreate(null));
            Guard(() => activity.PerformStart());
            Guard(() => activity.PerformPostCreate(null));
            Guard(() => activity.PerformResume());
            return activity;
        }

        private static void Guard(Action step)
        {
            try { step(); }
            catch (Exception e) { ReportCrash(e); }
        }

        /// <summary>The Home button: the activity goes to the background (OnPause, OnSaveInstanceState, OnStop).</summary>
        public static void Home() => RunOnMain(() =>
        {
            var activity = _foreground;
            if (activity is null) return;
            _foreground = null;
            _background = activity;
            Guard(() => activity.PerformPause());
            Guard(() => activity.PerformSaveInstanceState(new Android.OS.Bundle()));
            Guard(() => activity.PerformStop());
        });

        /// <summary>Back to the app from the recent apps / its icon: OnRestart, OnStart, OnResume (or a fresh launch).</summary>
        public static void Open() => RunOnMain(() =>
        {
            if (_foreground != null) return;
            var activity = _background;
            if (activity is null) { Launch(); return; }
            _background = null;
            _foreground = activity;
            Guard(() => activity.PerformRestart());
            Guard(() => activity.PerformStart());
            Guard(() => activity.PerformResume());
        });

        /// <summary>The Back button: the topmost window that takes it (a dialog), else the activity's OnBackPressed.</summary>
        public static void Back() => RunOnMain(() =>
        {
            Func<bool> handler;
            lock (WindowList) handler = WindowList.LastOrDefault(w => w.Back != null).Back;
            if (handler != null && handler()) return;
            _foreground?.OnBackPressed();
        });

        /// <summary>An activity finishes: OnPause, OnStop, OnDestroy; the phone shows the home screen.</summary>
        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Post(() =>
            {
                if (_foreground == activity) _foreground = null;
                if (_background == activity) _background = null;
                Guard(() => activity.PerformPause());
                Guard(() => activity.PerformStop());
                Guard(() => activity.PerformDestroy());
                Report("activity", $"{activity.GetType().Name} finished");
            });
        }

        /// <summary>Context.StartActivity: the app's own activities come to the front; other intents go to other apps.</summary>
        internal static void StartActivity(Context from, Intent intent)
        {
            var type = intent?.ComponentType;
            if (type != null && typeof(Activity).IsAssignableFrom(type) && type.Assembly == App)
            {
                Post(() =>
                {
                    var running = _foreground ?? _background;
                    if (running != null && running.GetType() == type)
                    {
                        if (_foreground == null) Open();
                        running.DeliverNewIntent(intent);
                    }
                    else
                    {
                        if (_foreground != null) Home();
                        StartActivityInstance(type, intent);
                    }
                });
                return;
            }
            if (intent?.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent target)
            {
                // the system's chooser: a list of the apps offered (the target, then the initial intents); the one picked gets its intent
                var choices = new[] { target }.Concat(intent.GetParcelableArrayExtra(Intent.ExtraInitialIntents)?.OfType<Intent>() ?? Enumerable.Empty<Intent>()).ToList();
                Post(() =>
                {
                    var list = new Android.Widget.ListView(from) { IdName = "chooser" };
                    list.Adapter = new Android.Widget.ArrayAdapter<string>(from, Android.Resource.Layout.SimpleListItem1, choices.Select(c => c.Package ?? c.Action).ToList());
                    var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(from).SetTitle(intent.GetStringExtra(Intent.ExtraTitle)).SetView(list).Create();
                    list.ItemClick += (s, e) => { dialog.Dismiss(); Report("intent", choices[e.Position].ToString()); };
                    dialog.Show();
                });
                return;
            }
            Report("intent", intent?.ToString() ?? "null");
        }

        // ---- windows above the activity: dialogs (A2) and overlays (A3), bottom to top ----

        private static readonly List<(Android.Views.View Root, string Kind, Func<bool> Back)> WindowList = new List<(Android.Views.View, string, Func<bool>)>();

        public static IReadOnlyList<(Android.Views.View Root, string Kind)> Windows
        {
            get { lock (WindowList) return WindowList.Select(w => (w.Root, w.Kind)).ToList(); }
        }

        public static void AddWindow(Android.Views.View root, string kind) => AddWindow(root, kind, null);

        /// <summary>A window; back (may be null) is asked first by the Back button and returns true when it took the press.</summary>
        public static void AddWindow(Android.Views.View root, string kind, Func<bool> back)
        {
            lock (WindowList)
            {
                WindowList.RemoveAll(w => w.Root == root);
                WindowList.Add((root, kind, back));
            }
        }

        public static void RemoveWindow(Android.Views.View root)
        {
            lock (WindowList) WindowList.RemoveAll(w => w.Root == root);
        }

        // ---- runtime permissions ----

        private static readonly HashSet<string> Granted = new HashSet<string>();
        private static (Activity Activity, string[] Permissions, int RequestCode)? _permissionRequest;

        /// <summary>Permissions the user has granted (e.g. "android.permission.ACCESS_FINE_LOCATION").</summary>
        public static ISet<string> GrantedPermissions => Granted;

        internal static bool IsGranted(string permission)
        {
            lock (Granted) return Granted.Contains(permission);
        }

        /// <summary>A permission request on screen that the user has not answered yet.</summary>
        public static bool PermissionRequestPending => _permissionRequest != null;

        /// <summary>ActivityCompat.RequestPermissions: asks the user unless all are granted already.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            permissions ??= Array.Empty<string>();
            if (permissions.All(IsGranted))
            {
                Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                    permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));
                return;
            }
            _permissionRequest = (activity, permissions, requestCode);
            Report("permission", "asks " + string.Join(", ", permissions.Where(p => !IsGranted(p))));
        }

        /// <summary>The user answers the pending permission request: allow grants all it asked for.</summary>
        public static void AnswerPermissions(bool allow)
        {
            var request = _permissionRequest;
            if (request is null) throw new InvalidOperationException("no permission request is pending");
            _permissionRequest = null;
            var (activity, permissions, code) = request.Value;
            if (allow) lock (Granted) foreach (var p in permissions) Granted.Add(p);
            var results = permissions.Select(p => IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            Post(() => activity.OnRequestPermissionsResult(code, permissions, results));
        }

        // ---- the app's package ----

        private static (string Package, long VersionCode, string VersionName)? _manifest;

        /// <summary>Package name and version from the app's Properties/AndroidManifest.xml (beside the app assembly).</summary>
        internal static (string Package, long VersionCode, string VersionName) Manifest
        {
            get
            {
                if (_manifest is null)
                {
                    var path = Path.Combine(AppFolder, "Properties", "AndroidManifest.xml");
                    var root = XDocument.Load(path).Root;
                    XNamespace android = "http://schemas.android.com/apk/res/android";
                    _manifest = ((string)root.Attribute("package"),
                        long.TryParse((string)root.Attribute(android + "versionCode"), out var code) ? code : 1,
                        (string)root.Attribute(android + "versionName"));
                }
                return _manifest.Value;
            }
        }

        /// <summary>The folder of the app assembly (its Resources/ and Properties/ are copied there).</summary>
        public static string AppFolder => Path.GetDirectoryName(App.Location);

        internal static string PackageName => Manifest.Package;

        /// <summary>The default shared preferences (&lt;package&gt;_preferences), shared by PreferenceManager and Essentials Preferences.</summary>
        public static ISharedPreferences DefaultPreferences => SharedPreferencesFile.Get(PackageName + "_preferences");

        private static Android.Content.Res.Resources _resources;
        internal static Android.Content.Res.Resources AppResources => _resources ??= new Android.Content.Res.Resources();

        /// <summary>The keyboard service (A2's).</summary>
        internal static Java.Lang.Object InputMethodManager => Android.Views.InputMethods.InputMethodManager.Instance;

        /// <summary>An empty options menu for an activity (A2's menu).</summary>
        internal static Android.Views.IMenu CreateMenu(Context context) => new Android.Views.MenuImpl(context);
    }
}
