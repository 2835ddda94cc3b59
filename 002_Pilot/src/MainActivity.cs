/*
 * Hosts the app's single activity: it swaps full-screen fragments in one container according to
 * the loaded application state, and keeps that choice in step with push events from a realtime
 * client, connectivity changes and permission results. OnCreate builds the UI, sounds and drawer,
 * OnPostCreate (or a granted permission result) runs InitializeAppAsync, and
 * GetAppropriateFragment decides which screen fits the current state. AddSpecificFragment is the
 * single gate for fragment changes: it refuses some changes, and while the activity is stopped it
 * records them in pending flags that OnStart replays. State, the backend and realtime clients and
 * the message stores live on a ViewModelProvider-retained view model, so they outlive the activity
 * instance, while the realtime event handlers must be attached again to each new instance. Saved
 * orders and registration codes are read from and written to one private SharedPreferences file as
 * JSON and strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using Firebase.Crashlytics;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Google.Android.Material.Tabs;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic;
using Pilot.Logic.Models;
using Pilot.Services;
using Pilot.Services.Backend;
using Xamarin.Essentials;
using Fragment = AndroidX.Fragment.App.Fragment;
using Process = Android.OS.Process;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot
{
    /// <summary>
    /// ConfigurationChanges covers ScreenSize and Orientation, so rotating the device does not
    /// recreate the activity. AdjustResize shrinks the layout when the soft keyboard opens.
    /// </summary>
    [Activity(Label = "Evnolio Mobile (Pilot)", MainLauncher = true, ResizeableActivity = true, SupportsPictureInPicture = true, Icon = "@mipmap/ic_launcher", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ShowForAllUsers = true, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MainActivity : AppCompatActivity
    {
        private bool _fragmentAdded;
        /// <summary>
        /// Filled by Client_OnRecreateRide from a recreate-ride push. It is then handed on by
        /// calling ProcessPendingRide on the HomeFragment, if that fragment is the one on screen.
        /// </summary>
        public OrderData RecreationPendingRide { get; set; }
        /// <summary>
        /// Retained across activity recreation by ViewModelProvider. Every property below that
        /// forwards to it (State, clients, stores) therefore survives rotation and recreation, but
        /// not the death of the process.
        /// </summary>
        private ActivityViewModel _viewModel;
        public BackendClient BackendClient => _viewModel.BackendClient;
        public ApplicationState State => _viewModel.State;
        public SignalRClient RealtimeClient => _viewModel.RealtimeClient;
        /// <summary>
        /// The string form of the process id saved in OnSaveInstanceState. OnCreate compares it
        /// with the current pid to tell a plain recreation from a restart after the process was
        /// killed.
        /// </summary>
        public string SavedProcessID => _viewModel.SavedProcessID;
        /// <summary>
        /// Set together with _isConfirmationFromBackground by ReceivedConfirmationFromBackground
        /// and consumed by the next OnStart, which opens this order's detail screen and then clears
        /// both.
        /// </summary>
        private SavedOrder _savedOrder;
        private bool _isConfirmationFromBackground;
        /// <summary>
        /// True from OnStop until the next OnStart. While it is set, fragment transactions are not
        /// committed. They are recorded in the pending flags below, because committing after the
        /// state is saved would fail.
        /// </summary>
        private bool _fragmentPaused;
        /// <summary>
        /// Each pending flag is replayed and cleared in OnStart: the first clears the whole back
        /// stack, the second pops one entry, and the third commits _pendingReplaceFragment. The pop
        /// flags then show whatever GetAppropriateFragment returns.
        /// </summary>
        private bool _fragmentPopPending;
        private bool _oneFragmentPopPending;
        private bool _fragmentReplacePending;
        private Fragment _pendingReplaceFragment;

        /// <summary>
        /// Set by GetLiveFragment, or created unattached by Connectivity_ConnectivityChanged.
        /// ProcessActiveOrder and ReloadSettings do nothing while it is null or detached.
        /// </summary>
        private HomeFragment _homeFragment;
        private ApplicationErrorDialog _applicationErrorDialog;
        private Toolbar _toolbar;
        private AndroidX.DrawerLayout.Widget.DrawerLayout _drawerLayout;
        private MediaPlayer _errorBuzzPlayer;
        private MediaPlayer _chatMessagePlayer;
        private MediaPlayer _chatReminderPlayer;
        private MediaPlayer _rideConfirmPlayer;
        private MediaPlayer _anouncementPlayer;
        /// <summary>
        /// Repeats the reminder sound every 8 seconds while State reports unread incoming items.
        /// NewMessagesReminderTimer_Elapsed stops it once nothing is unread.
        /// </summary>
        private Timer _newMessagesReminderTimer;
        public string NanoCode => State.NanoCode;
        public string RegistrationCode => State.RegistrationCode;
        public string CabIdentifier => State.CabIdentifier;
        /// <summary>
        /// Checks only the GPS provider. If the location service cannot be obtained, the
        /// null-conditional makes the comparison false, so location counts as inactive.
        /// </summary>
        public bool IsLocationActive => (GetSystemService(LocationService) as Android.Locations.LocationManager)?.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider) == true;
        /// <summary>
        /// True when there is no penalty, when its Start lies in the future, or when its End lies
        /// in the past, all compared in UTC. Example: Start null, End 10:00 UTC, now 11:00 UTC
        /// gives true. If Start and End are both null, the penalty counts as active indefinitely
        /// and this is false.
        /// </summary>
        public bool NoActivePenalty => State.ActivePenalty == null || (State.ActivePenalty.Start.HasValue && State.ActivePenalty.Start.Value > DateTime.UtcNow) || (State.ActivePenalty.End.HasValue && State.ActivePenalty.End.Value < DateTime.UtcNow);
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        /// <summary>
        /// SDK level 23 is Android 6.0, the level at which runtime permissions begin.
        /// GetAppropriateFragment shows NoVersionFragment below it.
        /// </summary>
        public bool IsMinimumRequiredVersion => ((int)Build.VERSION.SdkInt) >= 23;

        /// <summary>
        /// The order of steps matters. The view model must exist before anything reads State or the
        /// clients, and the realtime handlers are attached again first on recreation because the
        /// retained client still holds handlers of the destroyed instance. Any exception is
        /// reported to AppCenter and rethrown as a new exception that carries only the class name.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Returns the same view model instance on every recreation of this activity, so
                // State and the clients already exist after a rotation or restore.
                _viewModel = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(ActivityViewModel))) as ActivityViewModel;
                if (savedInstanceState != null)
                {
                    InvalidateOptionsMenu();
                    RegisterEvents();
                    // GetInt returns 0 when the key is missing, which becomes "0" and never equals
                    // a real pid in the check further down.
                    _viewModel.SavedProcessID = savedInstanceState.GetInt(nameof(SavedProcessID)).ToString();
                }
                AppCenter.Start("00000000-0000-0000-0000-000000000000", typeof(Analytics), typeof(Crashes));
                _applicationErrorDialog = new ApplicationErrorDialog(this);
                // Created only when absent, so stores that already hold messages are kept across
                // recreation. ReQueryActivationStatusAsync is the one place that replaces them.
                _viewModel.MessagesStore = _viewModel.MessagesStore ?? new DispatchMessagesStore();
                _viewModel.AnouncementsStore = _viewModel.AnouncementsStore ?? new DispatchAnouncementsStore();
                // Keeps the display awake for as long as this window is visible.
                Window?.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
                SetContentView(Resource.Layout.activity_main);
                _drawerLayout = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
                _toolbar = FindViewById<Toolbar>(Resource.Id.toolbarx);
                SetSupportActionBar(_toolbar);
                SupportActionBar.SetTitle(Resource.String.ApplicationTitle);
                _errorBuzzPlayer = MediaPlayer.Create(this, Resource.Raw.buzzer);
                _rideConfirmPlayer = MediaPlayer.Create(this, Resource.Raw.confirm_ride);
                _anouncementPlayer = MediaPlayer.Create(this, Resource.Raw.bell);

                var navigationView = FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.nav_view);
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                var menu = navigationView.Menu;
                navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;
                var headerView = navigationView.GetHeaderView(0);
                // Hidden supervisor gesture. The post-increment means the seventh tap (counter
                // value 6 > 5) passes, and only then if no 4-second reset has fired in between.
                // Because the timer repeats on a fixed period, the 4-second window is not measured
                // from the first tap.
                var headerClickCounter = 0;
                var headerResetTimer = new Timer(4000) { AutoReset = true };
                headerResetTimer.Elapsed += (_, _) => headerClickCounter = 0;
                headerResetTimer.Start();
                headerView.Click += (o, e) =>
                {
                    if (headerClickCounter++ > 5)
                    {
                        headerClickCounter = 0;
                        // Even after seven taps, the backlog menu item is only made visible for
                        // supervisors. Closing the drawer hides it again.
                        if (_viewModel.State.IsSupervisor)
                        {
                            menu.FindItem(Resource.Id.nav_backlog)?.SetVisible(true);
                        }
                    }
                };
                // The timer must exist before the restore check below and before any realtime
                // handler tries to start it. Handlers check it for null because OnDestroy clears
                // it.
                InitializeNewMessagesReminderTimer();
                if (savedInstanceState is not null)
                {
                    // On recreation, items may already be unread in the retained State, so the
                    // reminder is restarted here; otherwise it would only start again on the next
                    // push.
                    if ((State?.UnreadIncoming ?? 0) > 0 && _newMessagesReminderTimer is not null && !_newMessagesReminderTimer.Enabled)
                    {
                        _newMessagesReminderTimer.Start();
                    }
                }

                var toggle = new ActionBarDrawerToggle(this, _drawerLayout, _toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
                _drawerLayout.AddDrawerListener(toggle);
                _drawerLayout.DrawerClosed += (_, _) =>
                {
                    menu.FindItem(Resource.Id.nav_backlog)?.SetVisible(false);
                };
                toggle.SyncState();
                SupportActionBar.SetTitle(Resource.String.ApplicationTitle);
                base.OnCreate(savedInstanceState);
                // A different pid means the process was killed and restarted. The fragments
                // restored from the bundle belonged to the dead process, so the back stack is
                // emptied and InitializeAppAsync builds the screen from fresh state.
                if (savedInstanceState is not null && Process.MyPid() != int.Parse(SavedProcessID))
                {
                    while (SupportFragmentManager.BackStackEntryCount > 0)
                    {
                        SupportFragmentManager.PopBackStackImmediate();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw new Exception($"{nameof(MainActivity)}");
            }
        }

        /// <summary>
        /// Below API 23, permissions are granted at install, so initialization runs right away.
        /// Otherwise a missing location permission shows PendingPermissionFragment, and
        /// initialization waits for OnRequestPermissionsResult.
        /// </summary>
        protected override async void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Both coarse and fine location must be granted for initialization to run here.
            if ((int)Build.VERSION.SdkInt < 23 || HasLocationPermissions())
            {
                try
                {
                    // Errors are recorded in both AppCenter and Crashlytics but not rethrown.
                    // InitializeAppAsync still reaches its finally block, so a screen is shown.
                    await InitializeAppAsync();

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
                }
            }
            else
            {
                AddSpecificFragment(new PendingPermissionFragment());
            }
        }

        /// <summary>
        /// Request code 2 is the only one handled here; every other code goes to the base class. A
        /// single granted entry among the results is enough to continue.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == 2)
            {
                if (!grantResults.Any(gr => gr == Permission.Granted))
                {
                    Toast.MakeText(this, "Nu puteți folosi aplicația fără să oferiți permisiunile necesare", ToastLength.Long)?.Show();
                    return;
                }

                // Two back-stack entries are popped before InitializeAppAsync chooses the next
                // screen, so the permission screen is not left under the new one.
                SupportFragmentManager.PopBackStackImmediate();
                SupportFragmentManager.PopBackStackImmediate();
                await InitializeAppAsync();
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// Replays work that was deferred while the activity was stopped, in a fixed order: the
        /// pending replace, the full pop followed by the appropriate fragment, the single pop
        /// followed by the appropriate fragment, and finally the background ride confirmation.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            _fragmentPaused = false;
            if (_fragmentReplacePending)
            {
                var ft = this.SupportFragmentManager.BeginTransaction();
                // Tagged with the type name, like every commit in AddSpecificFragment, so later
                // FindFragmentByTag checks can find it.
                ft.Replace(Resource.Id.fragmentContainer, _pendingReplaceFragment, _pendingReplaceFragment.GetType().Name);
                ft.AddToBackStack(null);
                ft.Commit();
                _fragmentReplacePending = false;
                _pendingReplaceFragment = null;
            }
            if (_fragmentPopPending)
            {
                while (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    SupportFragmentManager.PopBackStackImmediate();
                }

                AddSpecificFragment(GetAppropriateFragment());
                _fragmentPopPending = false;
            }
            if (_oneFragmentPopPending)
            {
                SupportFragmentManager.PopBackStackImmediate();
                AddSpecificFragment(GetAppropriateFragment());
                _oneFragmentPopPending = false;
            }
            if (_isConfirmationFromBackground)
            {
                try
                {
                    // Keeps only the bottom back-stack entry, so the order detail screen sits
                    // directly above it and back navigation cannot return to the screens in
                    // between.
                    while (SupportFragmentManager.BackStackEntryCount > 1)
                    {
                        SupportFragmentManager.PopBackStackImmediate();
                    }
                    var ft = this.SupportFragmentManager.BeginTransaction();
                    ft.AddToBackStack(null);
                    ft.Replace(Resource.Id.fragmentContainer, new CurrentOrderDetailFragment(_savedOrder, false));
                    // CommitAllowingStateLoss tolerates a commit after the state was saved. Any
                    // exception is swallowed, and finally clears the saved order and flag, so a
                    // failed confirmation is never retried.
                    ft.CommitAllowingStateLoss();
                }
                catch { }
                finally
                {
                    _isConfirmationFromBackground = false;
                    _savedOrder = null;
                }
            }
        }

        protected override void OnStop()
        {
            _fragmentPaused = true;
            base.OnStop();
        }

        /// <summary>
        /// Stores the current pid, which OnCreate compares against on recreation to detect a
        /// restart of the process.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt(nameof(SavedProcessID), Process.MyPid());
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// ClearTimer assumes the timer exists. OnCreate creates it, so it is only missing if
        /// OnCreate failed before that point.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaching the realtime handlers matters because the client lives on the view model:
            // otherwise it would keep calling into this destroyed activity.
            ClearTimer();
            ReleaseMediaPlayers();
            UnregisterEvents();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Each player is released and then set to null, so later ?.Start calls are skipped instead
        /// of touching a released MediaPlayer.
        /// </summary>
        private void ReleaseMediaPlayers()
        {
            _errorBuzzPlayer?.Release();
            _errorBuzzPlayer = null;
            _chatMessagePlayer?.Release();
            _chatMessagePlayer = null;
            _chatReminderPlayer?.Release();
            _chatReminderPlayer = null;
            _rideConfirmPlayer?.Release();
            _rideConfirmPlayer = null;
            _anouncementPlayer?.Release();
            _anouncementPlayer = null;
        }

        private void ClearTimer()
        {
            // The handler is detached and the field cleared, so code that checks
            // _newMessagesReminderTimer for null will not restart it.
            _newMessagesReminderTimer.Stop();
            _newMessagesReminderTimer.Elapsed -= NewMessagesReminderTimer_Elapsed;
            _newMessagesReminderTimer = null;
        }

        protected override void OnRestart() => base.OnRestart();
        protected override void OnResume() => base.OnResume();
        /// <summary>
        /// Loads State only if the retained view model has none. It tags AppCenter and Crashlytics
        /// with the registration code when one exists. The finally block always shows a fragment,
        /// even after a failure, so the user never sees an empty container.
        /// </summary>
        private async Task InitializeAppAsync()
        {
            try
            {
                if (State is null)
                {
                    await RefreshApplicationStateAsync();
                }

                if (!string.IsNullOrWhiteSpace(State?.RegistrationCode))
                {
                    AppCenter.SetUserId(State.RegistrationCode);
                    FirebaseCrashlytics.Instance.SetUserId(State.RegistrationCode);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
            }
            finally
            {
                if (State is not null)
                {
                    // Sound reload reads resource ids from State, so it is skipped while State is
                    // null.
                    ReloadMessageNotificationSounds();
                }
                // This must run before ProcessActiveOrder: GetAppropriateFragment sets
                // _homeFragment through GetLiveFragment, and ProcessActiveOrder does nothing while
                // _homeFragment is null.
                AddCorrespondingFragment();
                ProcessActiveOrder();
            }
        }

        /// <summary>
        /// Resumes a ride that was still in progress. It runs only once the live home screen has
        /// been chosen, turns notifications off in State, and pushes the order detail screen on
        /// top.
        /// </summary>
        private void ProcessActiveOrder()
        {
            if (_homeFragment is null)
            {
                return;
            }
            var latestOrder = GetLatestSavedOrder();
            // GetLatestSavedOrder returns the newest saved order that has an app version code.
            // Only when it is marked current is it reopened.
            if (latestOrder?.IsCurrent == true)
            {
                _viewModel.State.AllowNotifications = false;
                AddSpecificFragment(new CurrentOrderDetailFragment(latestOrder, false));
            }
        }

        /// <summary>
        /// Fetches the current penalty from the backend, overwrites State.ActivePenalty with the
        /// result, and then updates the screen.
        /// </summary>
        public async Task CheckPenaltyAsync()
        {
            if (State is null)
            {
                return;
            }
            State.ActivePenalty = await ApplicationStateFactory.GetCurrentPenaltyAsync(State.AuthorizationDetails);
            DisplayPenaltyDetailsOnUI();
        }

        /// <summary>
        /// The displayed fragment is read before posting, and the decision is made on the UI
        /// thread. Any non-null penalty, even one whose window has not started, shows
        /// PenaltyFragment here, while GetAppropriateFragment uses the time window of
        /// NoActivePenalty.
        /// </summary>
        private void DisplayPenaltyDetailsOnUI()
        {
            var currentDisplayedFragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            RunOnUiThread(() =>
            {
                if (State.ActivePenalty is null)
                {
                    // A cleared penalty only changes the screen when PenaltyFragment is showing.
                    // The back stack is emptied and the appropriate screen shown, or deferred to
                    // OnStart if stopped. The confirm sound plays in both cases.
                    if (currentDisplayedFragment is PenaltyFragment)
                    {
                        if (_fragmentPaused)
                        {
                            _fragmentPopPending = true;
                        }
                        else
                        {
                            while (SupportFragmentManager.BackStackEntryCount > 0)
                            {
                                SupportFragmentManager.PopBackStackImmediate();
                            }
                            AddSpecificFragment(GetAppropriateFragment());
                            _fragmentPopPending = false;
                        }
                        _rideConfirmPlayer?.Start();
                    }
                }
                else
                {
                    // Guarding on the current fragment keeps repeated penalty events from stacking
                    // PenaltyFragment or replaying the buzzer.
                    if (currentDisplayedFragment is not PenaltyFragment)
                    {
                        AddSpecificFragment(new PenaltyFragment());
                        _errorBuzzPlayer?.Start();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing until the home fragment is attached. Map style and label colours are
        /// reapplied only when called from the options screen; state, home sounds and message
        /// sounds are always reloaded.
        /// </summary>
        public void ReloadSettings(bool reloadFromAppOptions = false)
        {
            if (_homeFragment?.Activity is null)
            {
                return;
            }

            _homeFragment.ReloadState();
            if (reloadFromAppOptions)
            {
                _homeFragment.SetMapStyle();
                _homeFragment.ChangeLabelsColor();
            }
            _homeFragment.ReloadSounds(State);
            ReloadMessageNotificationSounds();
        }

        /// <summary>
        /// Once GPS is enabled again, it asks for the appropriate fragment, usually replacing
        /// NoLocationFragment. While GPS is still off, it does nothing.
        /// </summary>
        public void ReQueryLocationStatus()
        {
            if (!IsLocationActive)
            {
                return;
            }
            AddSpecificFragment(GetAppropriateFragment());
        }

        private bool GetConnectionStatus(NetworkAccess access)
        {
            if (access == NetworkAccess.Internet)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only records the order. The detail screen is opened on the next OnStart, since the
        /// activity may be in the background when this is called.
        /// </summary>
        public void ReceivedConfirmationFromBackground(SavedOrder saved)
        {
            _isConfirmationFromBackground = true;
            _savedOrder = saved;
        }

        /// <summary>
        /// An open drawer is closed first. Otherwise the behaviour depends on the last fragment in
        /// the manager: home shows a hint, order detail decides for itself, and the no-connection
        /// screen ignores back. Any other screen pops only when more than one entry exists, so the
        /// bottom screen is never removed.
        /// </summary>
        public override async void OnBackPressed()
        {
            if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                _drawerLayout.CloseDrawer((int)GravityFlags.Start);
            }
            else
            {
                var currentFragment = this.SupportFragmentManager.Fragments.LastOrDefault();
                switch (currentFragment)
                {
                    case HomeFragment:
                        Toast.MakeText(this, "Folosiți meniul din stânga sus pentru opțiuni suplimentare", ToastLength.Long)?.Show();
                        break;
                    case CurrentOrderDetailFragment order:
                        await order.BackPressedBehaviourAsync();
                        break;
                    case NoConnectionFragment:
                        break;
                    default:
                        if (SupportFragmentManager.BackStackEntryCount > 1)
                        {
                            SupportFragmentManager.PopBackStack();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Every menu choice goes through AddSpecificFragmentOrContact, so without State the
        /// contact screen appears instead. The analytics call is wrapped so that a tracking failure
        /// cannot block navigation.
        /// </summary>
        private void NavigationView_NavigationItemSelected(object sender, Google.Android.Material.Navigation.NavigationView.NavigationItemSelectedEventArgs e)
        {
            try
            {
                Analytics.TrackEvent($"Selected menu item: {e.MenuItem.TitleFormatted}1", new Dictionary<string, string> { { "UserId", RegistrationCode } });
            }
            catch { }
            switch (e.MenuItem.ItemId)
            {
                case Resource.Id.nav_orders:
                    AddSpecificFragmentOrContact(new OrdersFragment());
                    break;
                case Resource.Id.nav_communication:
                    AddSpecificFragmentOrContact(new MessagesFragment());
                    break;
                case Resource.Id.nav_station:
                    AddSpecificFragmentOrContact(new StationsOverviewFragment());
                    break;
                case Resource.Id.nav_contact:
                    AddSpecificFragmentOrContact(new ContactFragment());
                    break;
                case Resource.Id.nav_about:
                    AddSpecificFragmentOrContact(new AboutFragment());
                    break;
                case Resource.Id.nav_events:
                    AddSpecificFragmentOrContact(new LogEntriesFragment());
                    break;
                case Resource.Id.nav_backlog:
                    AddSpecificFragmentOrContact(new SupervisorOverviewFragment());
                    break;
                case Resource.Id.nav_supervisor_penalties:
                    AddSpecificFragmentOrContact(new SupervisorPenaltiesFragment());
                    break;
                case Resource.Id.nav_options:
                    AddSpecificFragmentOrContact(new ApplicationPreferencesFragment());
                    break;
            }
            _drawerLayout.CloseDrawers();
        }

        /// <summary>
        /// The status check pops fragments and commits transactions, so it is moved onto the main
        /// thread before ReQueryActivationStatusAsync runs.
        /// </summary>
        private void RealtimeClient_OnStatusChange(object sender, IdentifierStatusChangeResponseModel e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await ReQueryActivationStatusAsync();
            });
        }

        /// <summary>
        /// Brings State back in line after the realtime connection is re-established, in this
        /// order: penalty, station, dispatch messages, announcements, and finally the reminder
        /// timer. If State cannot be loaded, nothing is synced.
        /// </summary>
        private async void RealtimeClient_OnReconnectDetails(object sender, NotifyReconnectDetails e)
        {
            if (State is null)
            {
                await RefreshApplicationStateAsync();
                if (State is null)
                {
                    return;
                }
            }

            var currentDisplayedFragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            // The pushed penalty replaces the local one, tagged with this device's registration
            // code and cab identifier. A null penalty clears it, and the screen is then updated
            // either way.
            if (e.ActivePenalty is not null)
            {
                State.ActivePenalty = new Logic.Models.ActivePenalty
                {
                    AppKey = State.RegistrationCode,
                    CabIdentifier = State.CabIdentifier,
                    Code = e.ActivePenalty.Code,
                    Name = e.ActivePenalty.Name,
                    Start = e.ActivePenalty.Start,
                    End = e.ActivePenalty.End
                };
            }
            else
            {
                State.ActivePenalty = null;
            }
            DisplayPenaltyDetailsOnUI();
            if (e.StationedDevice is not null)
            {
                var stationInfo = new Logic.Models.StationedDevice
                {
                    StationId = e.StationedDevice.StationId,
                    LastStationed = e.StationedDevice.LastStationed,
                    LastUpdate = e.StationedDevice.LastUpdate,
                    StationName = e.StationedDevice.StationName,
                    StationTime = e.StationedDevice.StationTime
                };
                State.CurrentStationInfo = stationInfo;
                // Station info is always written to State, but it is only drawn when the home
                // screen is the one on display.
                if (currentDisplayedFragment is HomeFragment home)
                {
                    RunOnUiThread(() =>
                    {
                        home.DisplayStationChange(stationInfo);
                    });
                }
            }
            else
            {
                State.CurrentStationInfo = null;
            }

            if (!string.IsNullOrWhiteSpace(e.LastMessageId))
            {
                // Messages are fetched only when the server's last message id differs from the
                // newest local one. If the communication screen is open, it refreshes itself
                // instead.
                if (State?.LastIncomingDispatchMessage?.Identifier != e.LastMessageId)
                {
                    if (currentDisplayedFragment is DispatchCommunicationFragment comm)
                    {
                        RunOnUiThread(async () =>
                        {
                            await comm.RefreshMessagesAsync();
                        });
                    }
                    else
                    {
                        // Asks only for messages after the last known local identifier. The
                        // store's returned collection then replaces State.DispatchMessages.
                        var responseMessages = await BackendClient.GetDispatchMessagesAsync(await State.AuthorizationDetails.GetAccessTokenAsync(), State?.LastIncomingDispatchMessage?.Identifier);
                        if (responseMessages is not null && responseMessages.Count() > 0)
                        {
                            // Read rules: outgoing messages count as read once FirstRead is set.
                            // Incoming ones count as read only if they were inserted before the
                            // activation timestamp. Example: activation at 09:00 and a message
                            // inserted at 08:30 gives read; at 09:30 it gives unread, and with no
                            // timestamp it is always unread.
                            State.DispatchMessages = await _viewModel.MessagesStore.StoreMessagesAsync(responseMessages.Select(m => new ChatMessage
                            {
                                Identifier = m.Id,
                                Outgoing = m.InitiatorType == CorrespondentType.Driver,
                                Author = m.InitiatorType == CorrespondentType.Driver ? State.CabIdentifier : "Dispecerat",
                                Content = m.TextContent,
                                Read = m.InitiatorType == CorrespondentType.Driver ? m.FirstRead.HasValue : (State.ActivationTimestamp.HasValue ? m.Inserted < State.ActivationTimestamp.Value : false),
                                TimeStamp = m.Inserted,
                                HasAudio = m.HasAudio
                            }));
                            if (State.UnreadDispatchMessages > 0)
                            {
                                RunOnUiThread(() =>
                                {
                                    Toast.MakeText(this, $"Mesaje noi de la dispecerat", ToastLength.Short).Show();
                                    if (currentDisplayedFragment is HomeFragment home)
                                    {
                                        home.RefreshUnreadMessages();
                                    }
                                    if (currentDisplayedFragment is MessagesFragment messagesFragment)
                                    {
                                        messagesFragment.RenderMessages();
                                    }
                                });
                                // The new-message sound plays off the UI thread, after the toast
                                // has been posted and only when unread messages exist.
                                _chatMessagePlayer?.Start();
                            }
                        }
                    }
                }
            }
            var lastDisplayedAnnouncementIdentifier = State?.LastAnouncement?.Code;
            if (!string.IsNullOrWhiteSpace(e.LastAnnouncementId))
            {
                // New announcements are fetched when there is no local announcement yet or when
                // the server's last id differs from the local one.
                if (string.IsNullOrWhiteSpace(lastDisplayedAnnouncementIdentifier) || lastDisplayedAnnouncementIdentifier != e.LastAnnouncementId)
                {
                    var responseMessages = await BackendClient.GetAnouncementsAsync(await State.AuthorizationDetails.GetAccessTokenAsync(), State?.LastAnouncement?.Code);
                    if (responseMessages is not null && responseMessages.Count() > 0)
                    {
                        // Only announcements inserted after a fixed cutoff are stored; older ones
                        // returned by the server are dropped.
                        foreach (var msg in responseMessages.Where(m => m.Inserted > DateTime.Parse("11/01/2023", System.Globalization.CultureInfo.InvariantCulture)))
                        {
                            await _viewModel.AnouncementsStore.StoreAnouncementAsync(new AnnouncementRequestModel
                            {
                                Identifier = msg.Id,
                                Message = msg.TextContent,
                                Inserted = msg.Inserted,
                                HasAudio = msg.HasAudio
                            });
                        }
                    }
                    // State is reloaded from the store as a whole, so it matches what was
                    // persisted, including items stored earlier.
                    State.DispatchAnouncements = _viewModel.AnouncementsStore.GetStoredAnouncements();
                    if (State.UnreadAnouncements > 0)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, $"Anunțuri noi de la dispecerat", ToastLength.Short).Show();
                            if (currentDisplayedFragment is HomeFragment home)
                            {
                                home.RefreshUnreadMessages();
                            }
                            if (currentDisplayedFragment is MessagesFragment messagesFragment)
                            {
                                messagesFragment.RefreshAnouncements();
                            }
                            _anouncementPlayer?.Start();
                        });
                    }
                }
            }
            // The reminder is started once after the sync if anything is still unread. The Enabled
            // check avoids restarting a timer that is already running.
            if ((State?.UnreadIncoming ?? 0) > 0)
            {
                if (_newMessagesReminderTimer is not null && !_newMessagesReminderTimer.Enabled)
                {
                    _newMessagesReminderTimer.Start();
                }
            }
        }

        /// <summary>
        /// Handles two message contexts. Ride messages addressed to this cab raise a toast and flag
        /// the saved order, unless that order's detail screen is open. Dispatch messages are added
        /// to State and stored. A ride message then falls through to the context check below and
        /// stops there.
        /// </summary>
        private void RealtimeClient_OnReceivedMessage(object sender, MessageRequestModel e)
        {
            var currentDisplayedFragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            // Ride messages are only surfaced when State.AllowPeekPreviousOrderMessages is on.
            if (e.Context.ContextType == "ride" && e.Destination == _viewModel.State.CabIdentifier && _viewModel.State.AllowPeekPreviousOrderMessages)
            {
                if (currentDisplayedFragment is CurrentOrderDetailFragment current)
                {
                    var order = current.GetSavedOrder();
                    if (order.Code == e.Context.ContextIdentifier)
                    {
                        return;
                    }
                }
                _chatMessagePlayer?.Start();
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, $"Mesaj nou în contextul comenzii: {e.TextContent.Truncate(50, "...")}", ToastLength.Short).Show();
                    MarkOrderAsHavingNewMessages(e.Context.ContextIdentifier);
                    if (currentDisplayedFragment is OrdersFragment orders)
                    {
                        orders.RefreshAdapter();
                    }
                });
            }
            if (e.Context.ContextType != "dispatch-communication")
            {
                return;
            }
            // The open communication screen shows incoming messages itself, so nothing is added
            // here and no duplicate appears.
            if (currentDisplayedFragment is DispatchCommunicationFragment)
            {
                return;
            }
            var message = new ChatMessage
            {
                Identifier = e.MessageUniqueIdentifier,
                Author = "Dispecerat",
                Outgoing = false,
                Content = e.TextContent,
                Read = false,
                TimeStamp = e.Timestamp,
                HasAudio = e.HasAudio
            };

            // The message is added to State at once so unread counts and the reminder see it. It
            // is persisted later, on the UI thread, after the screens refresh.
            State.DispatchMessages.Add(message);
            _chatMessagePlayer?.Start();
            if (_newMessagesReminderTimer is not null && !_newMessagesReminderTimer.Enabled)
            {
                _newMessagesReminderTimer.Start();
            }

            RunOnUiThread(async () =>
            {
                Toast.MakeText(this, $"Mesaj nou de la dispecerat: {e.TextContent.Truncate(50, "...")}", ToastLength.Short).Show();
                if (currentDisplayedFragment is HomeFragment home)
                {
                    home.RefreshUnreadMessages();
                }
                if (currentDisplayedFragment is MessagesFragment messagesFragment)
                {
                    messagesFragment.RenderMessages();
                }
                await _viewModel.MessagesStore.StoreMessageAsync(message);
            });
        }

        /// <summary>
        /// An empty destination means a broadcast. Any other destination must match this cab's
        /// identifier, ignoring case, or the announcement is dropped.
        /// </summary>
        private void RealtimeClient_OnReceivedAnnouncement(object sender, AnnouncementRequestModel e)
        {
            if (!string.IsNullOrWhiteSpace(e.Destination) && !e.Destination.Equals(CabIdentifier, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            var currentDisplayedFragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            var message = new SavedMessage()
            {
                Timestamp = e.Inserted ?? DateTime.Now,
                Code = e.Identifier,
                Destination = e.Destination,
                Text = e.Message,
                HasAudio = e.HasAudio
            };
            _viewModel.State.DispatchAnouncements.Add(message);
            _anouncementPlayer?.Start();
            if (_newMessagesReminderTimer is not null && !_newMessagesReminderTimer.Enabled)
            {
                _newMessagesReminderTimer.Start();
            }

            RunOnUiThread(async () =>
            {
                Toast.MakeText(this, $"Anunț nou:{e.Message.Truncate(50, "...")}", ToastLength.Short).Show();
                if (currentDisplayedFragment is HomeFragment home)
                {
                    home.RefreshUnreadMessages();
                    home.DisplayNewAnouncementMarker();
                }
                // Storing happens before the messages screen refreshes its announcements, so that
                // refresh includes the new item.
                await _viewModel.AnouncementsStore.StoreAnouncementAsync(e);
                if (currentDisplayedFragment is MessagesFragment messagesFragment)
                {
                    messagesFragment.RefreshAnouncements();
                }
            });
        }

        private async void RealtimeClient_OnPenaltyChange(object sender, PenaltyChangeResponseModel e)
        {
            await CheckPenaltyAsync();
        }

        /// <summary>
        /// Builds a pending ride from the push. ActualEstimation is in seconds: OriginalMinutes 7
        /// gives 420. The timestamp is the local receipt time in UTC. Only a displayed HomeFragment
        /// is told to process it; otherwise it waits in RecreationPendingRide.
        /// </summary>
        private void Client_OnRecreateRide(object sender, RecreateRideResponseModel e)
        {
            RecreationPendingRide = new OrderData
            {
                RegistrationCode = _viewModel.State.RegistrationCode,
                Identifier = e.RideIdentifier,
                Timestamp = DateTime.UtcNow,
                Latitude = e.Latitude,
                Longitude = e.Longitude,
                Address = e.Address,
                HasExactLocation = e.Destination.HasExactLocation,
                ClientName = e.ClientName,
                Comments = e.Comments,
                Option = e.Option,
                InitiatorType = e.InitiatorType,
                ActualEstimation = e.OriginalMinutes * 60,
            };
            var currentDisplayedFragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            if (currentDisplayedFragment is HomeFragment home)
            {
                home.ProcessPendingRide();
            }
        }

        /// <summary>
        /// Reconnects or disconnects the realtime client to follow network access, leaves the
        /// no-connection screen once online, and passes the status to the home fragment. If State
        /// is missing, it is loaded first, which may also create and connect the client.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (State is null)
            {
                await RefreshApplicationStateAsync();
            }

            var isConnected = GetConnectionStatus(e.NetworkAccess);
            if (isConnected)
            {
                if (_viewModel.RealtimeClient is not null)
                {
                    await _viewModel.RealtimeClient.ConnectAsync();
                }
            }
            else
            {
                if (_viewModel.RealtimeClient is not null)
                {
                    await _viewModel.RealtimeClient.DisconnectAsync();
                }
            }
            // Only a visible NoConnectionFragment is popped. While stopped, the pop is deferred
            // through _oneFragmentPopPending and replayed in OnStart.
            if (isConnected && SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is NoConnectionFragment)
            {
                if (_fragmentPaused)
                {
                    _oneFragmentPopPending = true;
                }
                else
                {
                    SupportFragmentManager.PopBackStackImmediate();
                    AddSpecificFragment(GetAppropriateFragment());
                }
            }
            // A fresh HomeFragment is created if none exists yet, so the connection status is
            // always recorded on some instance.
            if (_homeFragment == null)
            {
                _homeFragment = new HomeFragment();
            }
            _homeFragment.UpdateConnectionStatus(isConnected);
        }

        private void UnregisterEvents()
        {
            if (_viewModel?.RealtimeClient is null)
            {
                return;
            }
            _viewModel.RealtimeClient.ClearEvents();
        }

        /// <summary>
        /// Existing handlers are cleared first, so repeated calls (from OnCreate and every state
        /// refresh) never attach the same handler twice.
        /// </summary>
        private void RegisterEvents()
        {
            if (_viewModel?.RealtimeClient is null)
            {
                return;
            }
            UnregisterEvents();
            _viewModel.RealtimeClient.OnStatusChange += RealtimeClient_OnStatusChange;
            _viewModel.RealtimeClient.OnReceivedMessage += RealtimeClient_OnReceivedMessage;
            _viewModel.RealtimeClient.OnReconnectDetails += RealtimeClient_OnReconnectDetails;
            _viewModel.RealtimeClient.OnPenaltyChange += RealtimeClient_OnPenaltyChange;
            _viewModel.RealtimeClient.OnRecreateRide += Client_OnRecreateRide;
            _viewModel.RealtimeClient.OnReceivedAnnouncement += RealtimeClient_OnReceivedAnnouncement;
        }

        /// <summary>
        /// Replaces State on every call. Clients are created and connected only for a registered,
        /// activated, not deactivated device with valid authorization, and the ??= keeps existing
        /// client instances. If the factory returns null, State stays null and nothing is
        /// connected.
        /// </summary>
        public async Task RefreshApplicationStateAsync()
        {
            _viewModel.State = await ApplicationStateFactory.GetApplicationStateAsync(this);
            if (_viewModel.State is null)
            {
                return;
            }
            if (_viewModel.State.IsRegistered && _viewModel.State.IsActivated && !_viewModel.State.IsDeactivated && _viewModel.State.AuthorizationDetails is not null && _viewModel.State.AuthorizationDetails.IsValid)
            {
                _viewModel.BackendClient ??= new BackendClient(State);
                _viewModel.RealtimeClient ??= new SignalRClient(_viewModel.State);
                RegisterEvents();
                await _viewModel.RealtimeClient.ConnectAsync();
            }
        }

        /// <summary>
        /// Called on a pushed status change. It reloads state, clears the back stack (or defers the
        /// clear while stopped), and shows the fitting screen only when not stopped, since OnStart
        /// adds it later via _fragmentPopPending.
        /// </summary>
        public async Task ReQueryActivationStatusAsync()
        {
            await RefreshApplicationStateAsync();
            if (State is null)
            {
                return;
            }
            if (_fragmentPaused)
            {
                _fragmentPopPending = true;
            }
            else
            {
                while (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    SupportFragmentManager.PopBackStackImmediate();
                }
                _fragmentPopPending = false;
            }

            // An unregistered or deactivated device gets empty message stores, and its realtime
            // connection is dropped.
            if (State.IsRegistered == false || State.IsDeactivated == true)
            {
                _viewModel.MessagesStore = new DispatchMessagesStore();
                _viewModel.AnouncementsStore = new DispatchAnouncementsStore();
                if (_viewModel.RealtimeClient?.IsConnected == true)
                {
                    await _viewModel.RealtimeClient.DisconnectAsync();
                }
            }
            if (!_fragmentPaused)
            {
                AddSpecificFragment(GetAppropriateFragment());
            }
        }

        private bool HasLocationPermissions()
        {
            return HasPermission(Manifest.Permission.AccessCoarseLocation) && HasPermission(Manifest.Permission.AccessFineLocation);
        }

        private bool HasPermission(string manifestPermission) =>
            ContextCompat.CheckSelfPermission(this, manifestPermission) == Permission.Granted;

        /// <summary>
        /// Reads the saved order log from preferences. Orders without an app version code are
        /// ignored, and the one with the newest timestamp is returned. JSON that cannot be parsed
        /// is overwritten with an empty string, so later reads return null without failing again.
        /// </summary>
        private SavedOrder GetLatestSavedOrder()
        {
            var preferences = ApplicationContext?.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var serializedOrders = preferences?.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);
            if (string.IsNullOrWhiteSpace(serializedOrders))
            {
                return null;
            }
            try
            {
                var savedOrders = JsonSerializer.Deserialize<List<SavedOrder>>(serializedOrders, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                return savedOrders == null || savedOrders.Count == 0
                    ? null
                    : savedOrders.Where(o => o.AppVersionCode.HasValue).OrderByDescending(o => o.Timestamp).FirstOrDefault();
            }
            catch (Exception)
            {
                var editor = preferences.Edit();
                editor?.PutString(ApplicationStrings.ApplicationOrdersLog, string.Empty);
                editor?.Commit();
            }

            return null;
        }

        /// <summary>
        /// The checks run in priority order, and the first failing one picks the screen. Example:
        /// state present with an API URL, connected, no active penalty, registered, healthy,
        /// updated and activated, but GPS off, gives NoLocationFragment. Only when every check
        /// passes is the live home screen returned.
        /// </summary>
        private Fragment GetAppropriateFragment()
        {
            if (State is null)
            {
                // Without State, the screen depends only on network access: online means the
                // service failed, offline means no connection.
                return IsConnected ? new NoServiceFragment() : new NoConnectionFragment();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(State.ApiUrl))
                {
                    // A missing API URL means setup is incomplete: registered devices wait for
                    // activation, the others must register.
                    return State.IsRegistered ? new PendingActivationFragment() : new RegisterFragment();
                }
            }
            if (!IsMinimumRequiredVersion)
            {
                return new NoVersionFragment();
            }
            if (!IsConnected)
            {
                return new NoConnectionFragment();
            }
            if (!NoActivePenalty)
            {
                return new PenaltyFragment();
            }
            if (State.IsRegistered == false)
            {
                return new RegisterFragment();
            }
            if (State.IsWebserviceHealthy == false)
            {
                return new NoServiceFragment();
            }
            if (State.IsUpdated == false)
            {
                return new NoUpdateFragment();
            }
            if (State.IsActivated == false)
            {
                return new PendingActivationFragment();
            }

            if (!IsLocationActive)
            {
                return new NoLocationFragment();
            }
            if (!IsGooglePlayServicesInstalled())
            {
                return new GoogleServicesProblemFragment();
            }
            return GetLiveFragment();
        }

        /// <summary>
        /// Reuses the HomeFragment already in the manager under its type-name tag, so the map
        /// screen is not built twice.
        /// </summary>
        private Fragment GetLiveFragment()
        {
            _homeFragment = SupportFragmentManager.FindFragmentByTag(nameof(HomeFragment)) as HomeFragment ?? new HomeFragment();
            return _homeFragment;
        }

        /// <summary>
        /// Passes true so that a refusal caused by an open order detail, or by an already opened
        /// screen, shows no toast or buzzer during start-up.
        /// </summary>
        public void AddCorrespondingFragment()
        {
            AddSpecificFragment(GetAppropriateFragment(), true);
        }

        public void AddAppPreferencesFragment()
        {
            AddSpecificFragmentOrContact(new ApplicationPreferencesFragment());
        }

        /// <summary>
        /// Without State, every menu target is replaced by the contact screen with a notice that
        /// registration is needed first.
        /// </summary>
        private void AddSpecificFragmentOrContact(Fragment fragment)
        {
            if (State is null)
            {
                AddSpecificFragment(new ContactFragment { AdditionalMessage = "Nu puteți accesa alte funcționalități ale aplicației până nu vă înregistrați" });
            }
            else
            {
                AddSpecificFragment(fragment);
            }
        }

        /// <summary>
        /// The single gate for screen changes. With a non-empty back stack it refuses three cases:
        /// an order detail on top (with buzzer and toast unless called at start-up), a screen of
        /// the same type, and a type already in the stack. Accepted fragments replace the container
        /// and are pushed, or are deferred to OnStart while stopped.
        /// </summary>
        public void AddSpecificFragment(Fragment fragment, bool isFromOnPostCreate = false)
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                var currentDisplayedFragment = SupportFragmentManager.Fragments.Last();
                if (currentDisplayedFragment is CurrentOrderDetailFragment)
                {
                    if (!isFromOnPostCreate)
                    {
                        _errorBuzzPlayer?.Start();
                        Toast.MakeText(this, "Nu puteți folosi alte funcții ale aplicației cât timp aveți o comandă în curs", ToastLength.Short)?.Show();
                    }
                    return;
                }

                // Comparing exact types turns repeated selection of the current screen into a
                // no-op.
                if (currentDisplayedFragment.GetType().Equals(fragment.GetType()))
                {
                    return;
                }

                // This lookup works because each fragment is committed with its type name as tag.
                // A match deeper in the stack blocks the new one until the user closes the screens
                // above it.
                var alreadyExistingFragment = SupportFragmentManager.FindFragmentByTag(fragment.GetType().Name);
                if (alreadyExistingFragment is not null)
                {
                    if (!isFromOnPostCreate)
                    {
                        Toast.MakeText(this, "Nu puteți accesa această funcție pentru că a fost deschisă mai devreme. Închideți ferestrele pentru a o accesa din nou", ToastLength.Short)?.Show();
                    }
                    return;
                }
            }
            HideKeyboard();
            try
            {
                // Only one replacement can be pending: a second call while stopped overwrites the
                // first, so only the last fragment requested is shown in OnStart.
                if (_fragmentPaused)
                {
                    _fragmentReplacePending = true;
                    _pendingReplaceFragment = fragment;
                }
                else
                {
                    transaction.Replace(Resource.Id.fragmentContainer, fragment, fragment.GetType().Name);
                    transaction.AddToBackStack(null);
                    transaction.Commit();
                    _fragmentAdded = true;
                    _fragmentReplacePending = false;
                    _pendingReplaceFragment = null;
                }
            }
            catch (Exception ex)
            {
                // A failed commit is reported with the fragment type and fragment count, and an
                // error dialog names the type.
                string fragmentErrorName = $"{fragment?.GetType().Name ?? "null"}";
                string fragmentsCount = $"{SupportFragmentManager?.Fragments?.Count.ToString() ?? "0"}";
                StoreApplicationHandledException(ex, new Dictionary<string, string> { { "FragmentType", fragmentErrorName }, { "Fagments count:", fragmentsCount } });
                DisplayApplicationError("Nu se poate deschide aplicația", $"FragmentType: {fragmentErrorName}");
            }
        }

        private bool IsGooglePlayServicesInstalled()
        {
            // Only ConnectionResult.Success counts. Any other code, including states the user
            // could resolve, shows GoogleServicesProblemFragment.
            int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (queryResult == ConnectionResult.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads the stored event log text with its MD5 hex hash. State must be present, since
        /// the registration code and authorization come from it.
        /// </summary>
        public async Task SendEventLogDump()
        {
            var preferences = Android.App.Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var availableLog = preferences?.GetString(ApplicationStrings.ApplicationLogEntries, string.Empty);
            var hash = GetHash(availableLog);
            var logModel = new AppEventLog
            {
                AppKey = State.RegistrationCode,
                UploadTimestamp = DateTime.UtcNow,
                Content = availableLog,
                ContentHash = hash
            };
            await ApplicationStateFactory.SetCurrentEventLogDumpAsync(State.AuthorizationDetails, logModel);
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as uppercase hex: "X2" writes two characters per
        /// byte, so the 16-byte digest always gives 32 characters.
        /// </summary>
        public static string GetHash(string input)
        {
            string result = string.Empty;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                var hashBytes = md5.ComputeHash(inputBytes);
                var stringBuilder = new System.Text.StringBuilder();
                foreach (var hashByte in hashBytes)
                {
                    _ = stringBuilder.Append(hashByte.ToString("X2"));
                }
                result = stringBuilder.ToString();
            }
            return result;
        }

        private void StoreApplicationHandledException(System.Exception ex, IDictionary<string, string> additionalProperties = null)
        {
            Crashes.TrackError(ex, additionalProperties);
        }

        private void DisplayApplicationError(string title, string details)
        {
            // The dialog is shown before its title and details are set, so the text is updated on
            // a dialog that is already visible.
            _applicationErrorDialog.Show();
            _applicationErrorDialog.UpdateTitle(title);
            _applicationErrorDialog.UpdateDetails(details);
        }

        /// <summary>
        /// The codes must be written before the state refresh, which builds State from stored
        /// values. One entry is popped before the next screen is chosen, so the registration screen
        /// is not left underneath.
        /// </summary>
        public async Task PerformDeviceRegistrationAsync(string appKey, string nanoCode)
        {
            StoreRegistrationCode(appKey);
            StoreNanoCode(nanoCode);
            await RefreshApplicationStateAsync();
            SupportFragmentManager.PopBackStackImmediate();
            AddSpecificFragment(GetAppropriateFragment());
        }

        public void PerformDeviceReinitialization()
        {
            try
            {
                // Deletes the whole preferences file, so registration codes and the order and log
                // entries go with it. Any error is ignored.
                Android.App.Application.Context.DeleteSharedPreferences(ApplicationStrings.ApplicationId);
            }
            catch { }
        }

        private void StoreRegistrationCode(string code)
        {
            try
            {
                var preferences = Android.App.Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
                var editor = preferences?.Edit();
                editor?.PutString(ApplicationStrings.RegistrationCode, code);
                // Commit writes synchronously, so the code is already saved when
                // PerformDeviceRegistrationAsync refreshes state right after.
                editor?.Commit();
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "appkey", code } });
            }
        }

        private void StoreNanoCode(string code)
        {
            try
            {
                var preferences = Android.App.Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
                var editor = preferences?.Edit();
                editor?.PutString(ApplicationStrings.NanoCode, code);
                editor?.Commit();
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "nanocode", code } });
            }
        }

        private void HideKeyboard()
        {
            var inputMethodManager = GetSystemService(InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            // Uses the drawer layout's window token, which stays valid whichever fragment holds
            // focus.
            inputMethodManager?.HideSoftInputFromWindow(_drawerLayout.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
        }

        private void InitializeNewMessagesReminderTimer()
        {
            // Created but not started. AutoReset stays at its default of true, so once started it
            // fires every 8 seconds until stopped.
            _newMessagesReminderTimer = new Timer();
            _newMessagesReminderTimer.Elapsed += NewMessagesReminderTimer_Elapsed;
            _newMessagesReminderTimer.Interval = 8000;
        }

        /// <summary>
        /// Runs on a timer thread, not the UI thread. While the order detail screen is shown it
        /// stays silent but keeps running. Once nothing is unread, it stops itself until a new
        /// message or announcement starts it again.
        /// </summary>
        private void NewMessagesReminderTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var currentDisplayedFragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            if (currentDisplayedFragment is CurrentOrderDetailFragment)
            {
                return;
            }

            if (State.UnreadIncoming > 0)
            {
                _chatReminderPlayer?.Start();
            }
            else
            {
                _newMessagesReminderTimer?.Stop();
            }
        }

        /// <summary>
        /// New players are created from the sound ids in state each time; the old ones are
        /// released.
        /// </summary>
        public void ReloadMessageNotificationSounds()
        {
            _chatMessagePlayer?.Release();
            _chatReminderPlayer?.Release();
            // Reads State, so callers must make sure it is set. InitializeAppAsync checks it
            // before calling this.
            _chatMessagePlayer = MediaPlayer.Create(this, State.NewMessageSoundResourceId);
            _chatReminderPlayer = MediaPlayer.Create(this, State.ReminderSoundResourceId);
        }

        /// <summary>
        /// Sets HasNewMessages on the first saved order whose code matches, then rewrites the whole
        /// log. If there is no match, or the JSON fails to parse (the list stays empty), nothing is
        /// written and the stored log is left unchanged.
        /// </summary>
        private void MarkOrderAsHavingNewMessages(string identifier)
        {
            var preferences = Android.App.Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var serializedOrders = preferences?.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);
            List<SavedOrder> savedOrders = new List<SavedOrder>();
            if (!string.IsNullOrWhiteSpace(serializedOrders))
            {
                try
                {
                    savedOrders = JsonSerializer.Deserialize<List<SavedOrder>>(serializedOrders, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<SavedOrder>();
                }
                catch { }
            }
            var savedOrder = savedOrders.FirstOrDefault(c => c.Code == identifier);
            if (savedOrder is not null)
            {
                savedOrder.HasNewMessages = true;
                var editor = preferences?.Edit();
                editor?.PutString(ApplicationStrings.ApplicationOrdersLog, JsonSerializer.Serialize(savedOrders));
                editor?.Commit();
            }
        }
    }
}
