/*
 * Runs the home screen of the pilot app, which shows the list of incoming rides, the station,
 * network and location indicators, and an optional Google map with the driver's marker. Input
 * arrives from three places: location broadcasts from a bound LocationUpdatesService, ride,
 * confirmation and station events raised by the view model's realtime client, and bid broadcasts
 * sent from the floating widget. Incoming rides go into the view model's OrderCollection. Its bid
 * events and property changes come back here to send bids, open the confirmed order, or update and
 * stop the FloatingWindowService widget. The lifecycle order matters: OnCreate prepares the view
 * model, sounds and receivers; OnCreateView finds views and builds timers and the map; OnStart
 * binds the service and subscribes to client events; OnResume registers the receivers once;
 * OnDestroy and OnDetach undo all of this. System.Timers callbacks and client events can arrive
 * off the UI thread, so view work is posted through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic;
using Pilot.Logic.Models;
using Pilot.Services;
using Pilot.Services.FloatingWindowService;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using Fragment = AndroidX.Fragment.App.Fragment;
using static AndroidX.Core.Graphics.BlendModeCompat;
using static AndroidX.Core.Graphics.BlendModeColorFilterCompat;
using ToolbarExtensions = Pilot.Logic.ToolbarExtensions;

namespace Pilot
{
    /// <summary>
    /// Besides being the fragment, it is the map-ready callback handed to
    /// SupportMapFragment.GetMapAsync and the menu provider registered in OnCreateView.
    /// </summary>
    public class HomeFragment : Fragment, IOnMapReadyCallback, IMenuProvider
    {
        /// <summary>
        /// Assigned in OnCreateView. Adapter wraps the view model's Orders, and SubscribeRide
        /// refreshes it after a subscription.
        /// </summary>
        public RecyclerView RecyclerView;
        public RecyclerView.Adapter Adapter;
        public RecyclerView.LayoutManager LayoutManager;

        /// <summary>
        /// Obtained through ViewModelProvider, so it outlives a single fragment instance. It
        /// carries state, orders, the realtime client, timestamps and the widget ride id into a
        /// recreated fragment.
        /// </summary>
        private HomeViewModel _viewModel { get; set; }
        /// <summary>
        /// Starts at DateTime.MinValue, so IsLocationCacheExpired reports expired for the first fix
        /// and that fix is sent and drawn at once.
        /// </summary>
        private DateTime _lastLocationSent;
        /// <summary>
        /// Four timers: station polling every 4 s, network-down check every 7.5 s, server-down
        /// check every 5 s, and auto-hide of the station banner after 15 s.
        /// </summary>
        private System.Timers.Timer _stationDetailsCheckTimer { get; set; }
        private System.Timers.Timer _connectionDownTimer { get; set; }
        private System.Timers.Timer _serverConnectionDownTimer { get; set; }
        private System.Timers.Timer _stationMessageTimer { get; set; }
        /// <summary>
        /// Records whether ChangeLabelsColor last applied the dark palette. IsRefreshHomeUINeeded
        /// compares it with the current night window.
        /// </summary>
        private bool _isUIDark { get; set; }
        /// <summary>
        /// Stops repeated badge taps from stacking MessagesFragment instances. OnResume clears it
        /// so the badge works again after returning.
        /// </summary>
        private bool _messagesFragmentAdded { get; set; }
        /// <summary>
        /// Set when OnCreate returns early because MainActivity.State is still null. OnCreateView
        /// then loads the sounds once state exists.
        /// </summary>
        private bool _reloadSoundsNeeded { get; set; }
        /// <summary>
        /// Set when the ride currently in the floating widget expired, was cancelled or was sold.
        /// DisplayFloatingWidget then lets the next ride take over WidgetRideIdentifier.
        /// </summary>
        private bool _widgetRideExpired { get; set; }
        private bool _widgetRideCancelled { get; set; }
        private bool _widgetRideSold { get; set; }

        private MainActivity _mainActivity;
        /// <summary>
        /// Casts Activity lazily and caches it. OnAttach fills the cache directly when the context
        /// is a MainActivity.
        /// </summary>
        private MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);
        /// <summary>
        /// The registration code serves as the key for position updates, listening status and
        /// analytics.
        /// </summary>
        private string ApplicationKey => _viewModel.State.RegistrationCode;
        /// <summary>
        /// False when state is missing, and also false once a ride is confirmed. A confirmed driver
        /// therefore stops taking offers even while the stored flag is true.
        /// </summary>
        private bool AllowNotifications => (_viewModel?.State?.AllowNotifications ?? false)
            && !_viewModel.Orders.IsConfirmed;

        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private GoogleMap _googleMap;
        private FrameLayout _insideHomeFrameLayout;
        private TextView _networkStateText;
        private TextView _locationStrengthText;
        private TextView _stationText;
        private TextView _messageText;
        private TextView _stationMessageTitle;
        private TextView _stationMessageText;
        private Button _stationMessageButton;
        private ProgressBar _loadingMapProgressBar;
        private LinearLayout _messageLayout;
        private LinearLayout _stationMessageContainer;
        private IMenuItem _toggleNotificationsMenuItem;
        private CustomStationDialog _customStationDialog;
        private ConnectionDownDialog _connectionDownDialog;
        private ServerConnectionDownDialog _serverConnectionDownDialog;

        /// <summary>
        /// Sound players. The two bid-request players come from resource ids in state through
        /// ReloadSounds; the others come from fixed raw resources. ReleaseMediaPlayers frees all
        /// six.
        /// </summary>
        private MediaPlayer _bidRequestNoStationPlayer;
        private MediaPlayer _optionNotAvailablePlayer;
        private MediaPlayer _bidRequestPlayer;
        private MediaPlayer _rideConfirmPlayer;
        private MediaPlayer _rideCancelPlayer;
        private MediaPlayer _stationEntryPlayer;
        /// <summary>
        /// Driver position marker. MoveMarker removes the old marker and adds a new one on each
        /// call.
        /// </summary>
        private Marker _centerMarker;

        private IMenuItem _messagesMenuItem;
        private CustomBadgeView _messagesBadge;

        /// <summary>
        /// Both receivers are created in OnCreate, registered in OnResume and unregistered in
        /// OnDestroy. Each holds a reference back to this fragment.
        /// </summary>
        private LocationReceiver _locationReceiver { get; set; }
        private NotificationBidReceiver _notificationBidReceiver { get; set; }

        /// <summary>
        /// Filled in by CustomServiceConnection. OnDestroy unbinds only while _bound is true.
        /// </summary>
        private LocationUpdatesService _service;
        private bool _bound;
        private CustomServiceConnection _serviceConnection;

        /// <summary>
        /// True when the current local time lies outside the window from HourOfStartAutoNightTime
        /// to HourOfEndAutoNightTime. The hours default to 6 and 19 while state is null.
        /// </summary>
        private bool IsDaytime => !(DateTime.Now).IsTimeOfDayBetween(new TimeSpan(_viewModel.State?.HourOfStartAutoNightTime ?? 6, 0, 0), new TimeSpan(_viewModel.State?.HourOfEndAutoNightTime ?? 19, 0, 0));
        /// <summary>
        /// Because ?? binds tighter than ?:, this reads (AutoNightTime ?? true) ? IsDaytime :
        /// !(CurrentNightTime ?? true). Auto mode follows the clock; manual mode is light only when
        /// CurrentNightTime is false.
        /// </summary>
        public bool DisplayLight => _viewModel.State?.AutoNightTime ?? true ? IsDaytime : !(_viewModel.State?.CurrentNightTime ?? true);
        private Color NormalUITextColor => DisplayLight ? Color.Black : Color.White;
        /// <summary>
        /// True while the collection holds a subscribed order. False when the view model or Orders
        /// is null.
        /// </summary>
        public bool Subscribed => _viewModel?.Orders?.Subscribed ?? false;

        /// <summary>
        /// On connection it stores the service on the fragment, marks it bound and starts location
        /// updates at once. On disconnection it only clears the reference and the flag.
        /// </summary>
        private class CustomServiceConnection : Java.Lang.Object, IServiceConnection
        {
            public HomeFragment Fragment { get; set; }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // An explicit cast, so the binder must be the service's own
                // LocationUpdatesServiceBinder; any other binder would throw InvalidCastException.
                var serviceBinder = (LocationUpdatesServiceBinder)service;
                Fragment._service = serviceBinder.GetLocationUpdatesService();
                Fragment._bound = true;
                Fragment._service.RequestLocationUpdates();
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                Fragment._service = null;
                Fragment._bound = false;
            }
        }

        /// <summary>
        /// Turns location broadcasts into LocationChangedAsync calls. Each broadcast also rechecks
        /// the day/night theme, so location traffic also acts as the clock for the automatic night
        /// switch.
        /// </summary>
        private class LocationReceiver : BroadcastReceiver
        {
            public HomeFragment Fragment { get; set; }

            public override async void OnReceive(Context context, Intent intent)
            {
                // The typed GetParcelableExtra overload exists from API 33. Older devices use the
                // untyped overload below, with the same type check by pattern.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    if (intent.GetParcelableExtra("ro.lannomex.evnolio.pilot.location", Java.Lang.Class.FromType(typeof(Android.Locations.Location))) is Android.Locations.Location location)
                    {
                        await this.Fragment.LocationChangedAsync(location);
                    }
                }
                else
                {
                    if (intent.GetParcelableExtra("ro.lannomex.evnolio.pilot.location") is Android.Locations.Location location)
                    {
                        await this.Fragment.LocationChangedAsync(location);
                    }
                }

                // Runs even when the broadcast has no location extra, so every broadcast on this
                // action rechecks the theme.
                this.Fragment.RefreshHomeUIIfNeeded();
            }
        }

        /// <summary>
        /// Registered for both the bid action and the widget's dismiss action. The identifier extra
        /// decides whether anything happens, and the dismiss and participate flags pick the
        /// outcome.
        /// </summary>
        private class NotificationBidReceiver : BroadcastReceiver
        {
            public HomeFragment Fragment { get; set; }

            public override void OnReceive(Context context, Intent intent)
            {
                var identifier = intent.GetStringExtra("ro.lannomex.evnolio.pilot.bid_ride");
                if (!string.IsNullOrWhiteSpace(identifier))
                {
                    var dismiss = intent.GetBooleanExtra("dismiss", false);
                    var participate = intent.GetBooleanExtra("ro.lannomex.evnolio.pilot.bid_participate", false);

                    // Runs before the flags are checked, so the widget is stopped whenever it
                    // showed this ride, whatever the user chose.
                    Fragment.DismissFloatingWidget(identifier);

                    if (dismiss)
                    {
                        return;
                    }

                    // Participating subscribes the ride. Any other tap only expands its row in the
                    // list.
                    if (participate)
                    {
                        Fragment.SubscribeRide(identifier, "NotificationBidReceiver");
                    }
                    else
                    {
                        Fragment.ExpandRide(identifier);
                    }
                }
            }
        }

        /// <summary>
        /// Registration is guarded by a flag kept on the view model, so a pause and resume on the
        /// same fragment does not register the receivers twice.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Reset on every resume so the messages badge can open the messages screen again.
            _messagesFragmentAdded = false;
            if (_viewModel.ReceiversRegistered)
            {
                return;
            }

            LocalBroadcastManager.GetInstance(MainActivity).RegisterReceiver(_locationReceiver, new IntentFilter("ro.lannomex.evnolio.pilot.broadcast"));
            LocalBroadcastManager.GetInstance(MainActivity).RegisterReceiver(_notificationBidReceiver, new IntentFilter("ro.lannomex.evnolio.pilot.broadcast_bid_ride"));
            // The same receiver is also registered for the widget's dismiss action.
            // NotificationBidReceiver tells the two apart by the dismiss extra.
            LocalBroadcastManager.GetInstance(MainActivity).RegisterReceiver(_notificationBidReceiver, new IntentFilter(FloatingWindowService.ActionDismissRideBroadcast));

            _viewModel.ReceiversRegistered = true;
        }

        /// <summary>
        /// The app is visible now, so the floating widget is stopped. The service is bound once per
        /// fragment, the last marker is redrawn, client events are subscribed, and a ride left from
        /// recreation is replayed.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            //hide notification
            MainActivity.StopService(new Intent(_mainActivity, typeof(FloatingWindowService)));
            // Cleared together with stopping the service. The next background ride then becomes
            // the widget's ride in DisplayFloatingWidget.
            _viewModel.WidgetRideIdentifier = null;

            if (_serviceConnection == null)
            {
                _serviceConnection = new CustomServiceConnection { Fragment = this };
                Intent intent = new Intent(MainActivity, typeof(LocationUpdatesService));
                // Bind.AutoCreate starts the service if needed. Location updates begin in
                // OnServiceConnected, not here.
                MainActivity.BindService(intent, _serviceConnection, Bind.AutoCreate);
            }

            if (_viewModel?.LastKnownLocation != null) 
            {
                MoveMarker(_viewModel.LastKnownLocation);
            }

            // Prefers the activity's unread count and falls back to the view model's copy of
            // state.
            _messagesBadge.SetBadgeCount(MainActivity.State?.UnreadIncoming ?? _viewModel.State.UnreadIncoming);
            MarkToolbarAccordingly();

            // Keeps an existing client, so handlers are attached to and detached from the same
            // instance across restarts.
            _viewModel.RealtimeClient ??= MainActivity.RealtimeClient;
            // Goes through RegisterEvents, which clears handlers first, so repeated OnStart calls
            // leave one subscription per event.
            StartHub();

            ProcessPendingRide();
        }

        public override void OnPause()
        {
            base.OnPause();
            if (_messagesMenuItem?.ActionView != null)
            {
                // The menu provider is tied to the Resumed state, so OnCreateMenu reattaches this
                // handler when the menu is created again.
                _messagesMenuItem.ActionView.Click -= ActionView_Click;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            if (context is MainActivity mainActivity)
            {
                _mainActivity = mainActivity;
            }
        }

        /// <summary>
        /// Declared async void, so the lifecycle continues at the first await. When state has to be
        /// refreshed, the code after that await can finish after OnCreateView has already run.
        /// </summary>
        public override async void OnCreate(Bundle savedState)
        {
            try
            {
                base.OnCreate(savedState);
                // Initializes the Maps SDK before any SupportMapFragment or
                // BitmapDescriptorFactory use.
                MapsInitializer.Initialize(_mainActivity);

                // Falls back to a fresh HomeViewModel if the provider does not return that type.
                _viewModel = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(HomeViewModel))) as HomeViewModel ?? new HomeViewModel();
                // A saved bundle means the fragment is being recreated. Toolbar, fixed-sound
                // players and dialogs are restored here ahead of OnCreateView; the ??= keeps any
                // that already exist.
                if (savedState != null)
                {
                    _toolbar ??= Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);

                    _rideCancelPlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.cancel_ride);
                    _rideConfirmPlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.confirm_ride);

                    _optionNotAvailablePlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.option_not_available);
                    _stationEntryPlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.station_entry);

                    _connectionDownDialog ??= new ConnectionDownDialog(MainActivity);
                    _serverConnectionDownDialog ??= new ServerConnectionDownDialog(MainActivity);

                    // Timers and client and order handlers are wired here only when the
                    // container's current fragment is not a HomeFragment. Otherwise OnCreateView
                    // and OnStart wire them.
                    if (!(MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is HomeFragment))
                    {
                        InitializeConnectionDownTimer();
                        InitializeServerConnectionDownTimer();
                        RegisterEvents();
                        RegisterOrderEvents();
                    }
                }

                // On first creation the view model takes the activity's state, refreshing it first
                // if the activity has none yet.
                if (_viewModel.State == null)
                {
                    if (MainActivity.State == null)
                    {
                        await MainActivity.RefreshApplicationStateAsync();
                    }

                    _viewModel.State = MainActivity.State;
                    _viewModel.CurrentStationInfo = _viewModel.State?.CurrentStationInfo;
                }

                // If state is still missing, sound loading moves to OnCreateView and the method
                // stops. Orders and the receivers are then not created by this call.
                if (MainActivity.State == null)
                {
                    this._reloadSoundsNeeded = true;
                    return;
                }

                // Built once per view model, so a recreated fragment keeps its rides and
                // subscription.
                _viewModel.Orders ??= new OrderCollection(_viewModel.State);

                _locationReceiver = new LocationReceiver { Fragment = this };
                _notificationBidReceiver = new NotificationBidReceiver { Fragment = this };

                ReloadSounds(_viewModel.State);
                MainActivity.ReloadMessageNotificationSounds();
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center Crashes, tagged with the cab identifier or
                // "null", and then a new exception is thrown.
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    {"CabIdentifier", MainActivity?.CabIdentifier ?? "null" }
                };

                Crashes.TrackError(ex, properties);

                throw new Exception("Home - OnCreate");
            }
        }

        /// <summary>
        /// Each boolean is set after a stage succeeds. A crash report then shows how far view
        /// creation got before it failed.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The menu lives only while the view is at least resumed. OnCreateMenu and
            // OnMenuItemSelected are driven by this registration.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            bool findViewItems = false;
            bool initViewModel = false;
            bool setAdapter = false;
            bool initDialogs = false;
            bool initSounds = false;
            bool setupEventHandlers = false;
            bool setupTimersAndLabels = false;
            bool displayedMap = false;

            View view = inflater.Inflate(Resource.Layout.fragment_home, container, false);

            try
            {
                // Re-reads state from the activity on every view creation, so settings changed
                // elsewhere apply to the new view.
                _viewModel.State = MainActivity.State;
                // Finishes the sound loading that OnCreate skipped when state was unavailable.
                if (_reloadSoundsNeeded)
                {
                    ReloadSounds(_viewModel.State);
                    MainActivity.ReloadMessageNotificationSounds();
                    _reloadSoundsNeeded = false;
                }

                // Reattaches order handlers for this instance. RegisterOrderEvents clears earlier
                // ones first, including lambdas from a previous fragment.
                RegisterOrderEvents();

                initViewModel = true;

                // The toolbar belongs to the activity, not to the inflated view, so it is looked
                // up on Activity.
                _toolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);

                _insideHomeFrameLayout = view?.FindViewById<FrameLayout>(Resource.Id.homeFrameLayout);
                _messageText = view?.FindViewById<TextView>(Resource.Id.messageText);

                _stationMessageTitle = view?.FindViewById<TextView>(Resource.Id.stationMessageTitle);
                _stationMessageText = view?.FindViewById<TextView>(Resource.Id.stationMessageText);
                _stationMessageButton = view?.FindViewById<Button>(Resource.Id.closeButton);

                _loadingMapProgressBar = view?.FindViewById<ProgressBar>(Resource.Id.loadingMapProgressBar);
                _messageLayout = view?.FindViewById<LinearLayout>(Resource.Id.messageLayout);
                _stationMessageContainer = view?.FindViewById<LinearLayout>(Resource.Id.stationMessageContainer);
                _networkStateText = view?.FindViewById<TextView>(Resource.Id.networkStateText);
                _locationStrengthText = view?.FindViewById<TextView>(Resource.Id.locationStrengthText);
                _stationText = view?.FindViewById<TextView>(Resource.Id.stationText);
                RecyclerView = view?.FindViewById<RecyclerView>(Resource.Id.ordersList);

                findViewItems = true;

                _messagesBadge = new CustomBadgeView(MainActivity);
                LayoutManager = new LinearLayoutManager(MainActivity);

                RecyclerView?.SetLayoutManager(LayoutManager);
                // The item animator is removed, so list updates redraw without change animations.
                RecyclerView?.SetItemAnimator(null);

                // The adapter and the swipe callback below get the same Orders instance, so swipes
                // and row events act on one collection.
                CustomOrdersRecyclerAdapter adapter = new CustomOrdersRecyclerAdapter(_viewModel.Orders, _viewModel.State, MainActivity);
                Adapter = adapter;
                adapter.OnItemClick += OnOrderRowClick;
                adapter.OnDismiss += OnOrderRowDismiss;

                RecyclerView?.SetAdapter(Adapter);

                setAdapter = true;

                // No drag directions, and only left swipes are handled.
                SwipeToDeleteCallback callback = new SwipeToDeleteCallback(0, ItemTouchHelper.Left, _mainActivity, adapter, _viewModel.Orders);
                ItemTouchHelper itemTouchHelper = new ItemTouchHelper(callback);
                itemTouchHelper.AttachToRecyclerView(RecyclerView);

                // All three dialogs are rebuilt for each view, replacing any copies created during
                // OnCreate restoration.
                _customStationDialog = new CustomStationDialog(MainActivity);
                _connectionDownDialog = new ConnectionDownDialog(MainActivity);
                _serverConnectionDownDialog = new ServerConnectionDownDialog(MainActivity);

                initDialogs = true;

                // ??= keeps players already created during restoration and fills in any that were
                // released.
                _optionNotAvailablePlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.option_not_available);
                _rideConfirmPlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.confirm_ride);
                _rideCancelPlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.cancel_ride);
                _stationEntryPlayer ??= MediaPlayer.Create(MainActivity, Resource.Raw.station_entry);

                initSounds = true;

                // Closing the station dialog stops the 4 s polling that the station tap started.
                _customStationDialog.DismissEvent += (a, b) =>
                {
                    _stationDetailsCheckTimer.Stop();
                };

                if (_networkStateText != null)
                {
                    // Tapping the network label forces a reconnect: disconnect first, then connect
                    // again.
                    _networkStateText.Click += async (a, b) =>
                    {
                        await _viewModel.RealtimeClient.DisconnectAsync();
                        await _viewModel.RealtimeClient.ConnectAsync();
                    };
                }

                if (_stationText != null)
                {
                    DisplayStationValue();

                    _stationText.Click += (a, b) =>
                    {
                        // The dialog opens only when a station is known and state allows peeking.
                        // Otherwise the tap does nothing.
                        if (_viewModel.CurrentStationInfo == null || !_viewModel.State.AllowPeekStationPosition)
                        {
                            return;
                        }

                        _customStationDialog.Show();
                        _customStationDialog.UpdateTitle(_viewModel.CurrentStationInfo.StationName);
                        _customStationDialog.UpdateText("Se actualizează situația stației");

                        // Starts the 4 s timer whose ticks fetch the stationed devices and replace
                        // the placeholder text.
                        _stationDetailsCheckTimer.Start();
                    };
                }

                if (_messageLayout != null)
                {
                    _messageLayout.Click += (a, b) =>
                    {
                        // The message is taken and cleared before navigating, so a second tap on
                        // the banner finds nothing and only hides it.
                        var currentMessage = _viewModel.CurrentReceivedMessage;
                        _viewModel.CurrentReceivedMessage = null;
                        _messageLayout.Visibility = ViewStates.Gone;

                        if (currentMessage != null)
                        {
                            StartNavigationForCurrentMessage(currentMessage);
                        }
                    };
                }

                if (_stationMessageButton != null)
                {
                    // Slides the station banner out and hides it when the animation ends. If the
                    // animation cannot start, it hides at once. Either way the 15 s auto-hide
                    // timer is stopped.
                    _stationMessageButton.Click += (a, b) =>
                    {
                        try
                        {
                            Animation animation = AnimationUtils.LoadAnimation(_mainActivity, Resource.Animation.slide_out_up);
                            animation.AnimationEnd += (e, h) =>
                            {
                                _stationMessageContainer.Visibility = ViewStates.Gone;
                            };

                            _stationMessageContainer.StartAnimation(animation);
                        }
                        catch
                        {
                            _stationMessageContainer.Visibility = ViewStates.Gone;
                        }
                        finally
                        {
                            if (_stationMessageTimer.Enabled)
                            {
                                _stationMessageTimer.Stop();
                            }
                        }
                    };
                }

                // Needs _toolbar and state, both set above.
                MarkToolbarAccordingly();

                setupEventHandlers = true;

                if (_messageLayout != null)
                {
                    _messageLayout.Visibility = ViewStates.Gone;
                }

                // Creates all four timers. The click handlers above use them, but only after user
                // input, which comes after this point.
                InitializeTimers();

                ChangeLabelsColor();

                setupTimersAndLabels = true;

                // The map area holds a SupportMapFragment when DisplayMap is on, or an empty
                // Fragment when it is off.
                FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                Fragment fragment = _viewModel.State.DisplayMap ? SupportMapFragment.NewInstance(new GoogleMapOptions()) : new Fragment();
                transaction.Replace(Resource.Id.homeFrameLayout, fragment);

                transaction.Commit();

                // With a map, styling waits for OnMapReady. Without one, SetMapStyle colors the
                // empty frame for the current theme.
                if (_viewModel.State.DisplayMap)
                {
                    (fragment as SupportMapFragment)?.GetMapAsync(this);
                }
                else
                {
                    SetMapStyle();
                }

                displayedMap = true;
                
                return view;
            }
            catch (Exception ex)
            {
                // The stage flags are reported with the exception, and the original exception is
                // kept as the inner exception of the one rethrown.
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "findViewItems", $"{findViewItems}" },
                    { "initViewModel", $"{initViewModel}" },
                    { "setAdapter", $"{setAdapter}" },
                    { "initDialogs", $"{initDialogs}" },
                    { "initSounds", $"{initSounds}" },
                    { "setupEventHandlers", $"{setupEventHandlers}" },
                    { "setupTimersAndLabels", $"{setupTimersAndLabels}" },
                    { "displayedMap", $"{displayedMap}" }
                };

                Crashes.TrackError(ex, properties);

                throw new Exception("HomeFragment - OnCreateView", ex);
            }
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Stops the widget, pushes the final listening status, detaches the server-down timer and
        /// unbinds the service. Failures are reported instead of thrown, so base.OnDestroy still
        /// runs.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                MainActivity.StopService(new Intent(_mainActivity, typeof(FloatingWindowService)));

                // Fire-and-forget. An exception inside this task is not caught by the surrounding
                // catch.
                Task.Run(async () =>
               {
                   await _viewModel.RealtimeClient.UpdateListeningStatusAsync(ApplicationKey, AllowNotifications);
               });

                if (_serverConnectionDownTimer != null)
                {
                    _serverConnectionDownTimer.Elapsed -= ServerConnectionDownTimer_Elapsed;
                }

                // The receivers point at this fragment, so they go with it; the next instance
                // registers its own in OnResume.
                LocalBroadcastManager.GetInstance(MainActivity).UnregisterReceiver(_locationReceiver);
                LocalBroadcastManager.GetInstance(MainActivity).UnregisterReceiver(_notificationBidReceiver);
                _viewModel.ReceiversRegistered = false;

                if (_bound)
                {
                    MainActivity.UnbindService(_serviceConnection);
                    _bound = false;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    {"SignalRClient Instance", GetNullState(_viewModel.RealtimeClient)}
                };

                Crashes.TrackError(ex, properties);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Releases what OnCreate and OnCreateView created: players, timers, client handlers and
        /// order handlers.
        /// </summary>
        public override void OnDetach()
        {
            ReleaseMediaPlayers();
            ClearTimers();
            ClearEvents();
            ClearOrderEvents();
            base.OnDetach();
        }

        /// <summary>
        /// Each player is nulled after release, so the ??= creations in OnCreate and OnCreateView
        /// build new ones next time.
        /// </summary>
        private void ReleaseMediaPlayers()
        {
            _optionNotAvailablePlayer?.Release();
            _optionNotAvailablePlayer = null;

            _rideCancelPlayer?.Release();
            _rideCancelPlayer = null;

            _rideConfirmPlayer?.Release();
            _rideConfirmPlayer = null;

            _bidRequestPlayer?.Release();
            _bidRequestPlayer = null;

            _bidRequestNoStationPlayer?.Release();
            _bidRequestNoStationPlayer = null;

            _stationEntryPlayer?.Release();
            _stationEntryPlayer = null;
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // The menu is cleared before inflating, so repeated creation does not duplicate items.
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.toolbar_menu, menu);

            _toggleNotificationsMenuItem = menu.FindItem(Resource.Id.toggleNotifications);

            IMenuItem messageItem = menu.FindItem(Resource.Id.showMessages);

            if (messageItem != null)
            {
                _messagesMenuItem = messageItem;
                // The badge view replaces the item's icon. Its click, not OnMenuItemSelected,
                // opens the messages screen.
                messageItem.SetActionView(_messagesBadge);
                messageItem.ActionView.Click += ActionView_Click;
            }

            // Dereferences _toggleNotificationsMenuItem without a check, so toolbar_menu must
            // contain the toggleNotifications item.
            MarkToggleNotificationsAccordingly();
        }
        private void ActionView_Click(object sender, EventArgs e)
        {
            if (!_messagesFragmentAdded)
            {
                this.MainActivity.AddSpecificFragment(new MessagesFragment(), false);
            }

            _messagesFragmentAdded = true;
        }

        /// <summary>
        /// Returns true only for the two items handled here, leaving other items to other menu
        /// handlers.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            switch (item.ItemId)
            {
                case Resource.Id.toggleNotifications:
                    ToggleAllowNotifications();
                    return true;
                case Resource.Id.testNotification:
                    DisplayTestNotification();

                    return true;
                default:
                    return false;
            }
        }

        public void RefreshUnreadMessages() 
        {
            // Reads MainActivity.State directly, with no fallback to the view model's copy as
            // OnStart has.
            _messagesBadge.SetBadgeCount(MainActivity.State.UnreadIncoming);
        }

        /// <summary>
        /// Refuses when offline, ignores rides not in the list, and allows only one subscription at
        /// a time. For example, with ride A subscribed, tapping B shows the "already participating"
        /// toast until A is answered.
        /// </summary>
        public void SubscribeRide(string rideIdentifier, string trigger)
        {

            if (!MainActivity.IsConnected)
            {
                Toast.MakeText(_mainActivity, "Nu se poate participa la comandă - lipsă INTERNET!", ToastLength.Long).Show();
                return;
            }

            var order = this._viewModel?.Orders?.Orders?.FirstOrDefault(o => o.Identifier == rideIdentifier);
            if (order == null)
            {
                return;
            }

            if (!_viewModel.Orders.Subscribed)
            {
                _viewModel?.Orders?.SubscribeOrder(rideIdentifier, trigger);
                // Redraws the whole list so every row reflects the new subscribed state.
                Adapter.NotifyDataSetChanged();

                return;
            }

            Toast.MakeText(MainActivity, "Ați participat deja la o comandă, nu puteți participa la alta până nu primiți un răspuns", ToastLength.Long)?.Show();
        }

        public void ExpandRide(string rideIdentifier)
        {
            // Only marks the order as expanded. No adapter notification is made in this method.
            var order = _viewModel?.Orders?.Orders.FirstOrDefault(o => o.Identifier == rideIdentifier);
            if (order != null)
            {
                order.IsExpanded = true;
            }
        }

        public void DismissFloatingWidget(string rideIdentifier)
        {
            // The service is stopped only when it is showing this ride; a broadcast for another
            // ride leaves the widget alone.
            if (_viewModel.WidgetRideIdentifier == rideIdentifier)
            {
                _viewModel.WidgetRideIdentifier = null;

                MainActivity.StopService(new Intent(_mainActivity, typeof(FloatingWindowService)));
            }
        }

        /// <summary>
        /// Sends the bid with the estimated minutes, the last known coordinates and the distance,
        /// then records analytics and a local log entry. Any failure shows a toast on the UI
        /// thread, and nothing is logged.
        /// </summary>
        private async Task OrderBidAsync(BidEventArgs bid)
        {
            try
            {
                await _viewModel.RealtimeClient.SendBidAsync(bid.Identifier, _viewModel.State.RegistrationCode,
                    bid.Minutes, _viewModel.State.LastLocation.Latitude, _viewModel.State.LastLocation.Longitude, bid.Distance);

                TrackEvent("SendBid", new Dictionary<string, string>
                {
                    { "RideIdentifier", bid.Identifier },
                    { "Latitude", _viewModel.State.LastLocation.Latitude.ToString(CultureInfo.InvariantCulture) },
                    { "Longitude", _viewModel.State.LastLocation.Longitude.ToString(CultureInfo.InvariantCulture) },
                    { "Distance", bid.Distance?.ToString(CultureInfo.InvariantCulture) },
                    { "Minutes", bid.Minutes.ToString() },
                    { "Trigger", bid.Trigger }
                });

                SaveLogEntry(LogEntryType.SendBid, bid.Identifier, $"Minute: {bid.Minutes}\r\nCoordonate: {_viewModel.State.LastLocation.Latitude}, {_viewModel.State.LastLocation.Longitude}\r\nDistanța: {bid.Distance}\r\nTrigger: {bid.Trigger}");
            }
            catch
            {
                Activity.RunOnUiThread(() =>
                {
                    Toast.MakeText(_mainActivity, "Nu se poate participa la comandă " + (MainActivity.IsConnected ? "" : "- lipsă INTERNET!"), ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Changes only the minutes of an existing bid. Success is logged under the SendBid entry
        /// type too.
        /// </summary>
        private async Task OrderBidChangeAsync(BidEventArgs bid)
        {
            try
            {
                await _viewModel.RealtimeClient.ChangeBidAsync(bid.Identifier, bid.Minutes);

                TrackEvent("ChangeBid", new Dictionary<string, string>
                    {
                        { "RideIdentifier", bid.Identifier },
                        { "Minutes", bid.Minutes.ToString() },
                    });

                SaveLogEntry(LogEntryType.SendBid, bid.Identifier, $"Minute: {bid.Minutes}");
            }
            catch
            {
                Toast.MakeText(_mainActivity, "Nu se pot schimba minutele estimate " + (MainActivity.IsConnected ? "" : "- lipsă INTERNET!"), ToastLength.Long).Show();
            }
        }

        private void OnOrderRowDismiss(object sender, string e)
        {
        }

        private void OnOrderRowClick(object sender, string identifier)
        {
        }

        /// <summary>
        /// Does nothing until the view model has a realtime client. Clearing first keeps exactly
        /// one handler per event however often it is called.
        /// </summary>
        private void RegisterEvents()
        {
            if (_viewModel?.RealtimeClient == null)
            {
                return;
            }

            ClearEvents();

            _viewModel.RealtimeClient.OnConnectionStateChange += Client_OnConnectionStateChange;
            _viewModel.RealtimeClient.OnDataReceived += ClientOnDataReceived;
            _viewModel.RealtimeClient.OnConfirmationData += ClientOnConfirmationData;
            _viewModel.RealtimeClient.OnStationChange += ClientOnStationChange;
            _viewModel.RealtimeClient.OnBidAcknowledge += Client_OnBidAcknowledge;
            _viewModel.RealtimeClient.OnRideTick += ClientOnRideTick;
            _viewModel.RealtimeClient.OnRequireEventLogDump += ClientOnRequireEventLogDump;
        }

        /// <summary>
        /// Mirrors RegisterEvents, so it is harmless to call when nothing is attached.
        /// </summary>
        private void ClearEvents()
        {
            if (_viewModel?.RealtimeClient == null)
            {
                return;
            }

            _viewModel.RealtimeClient.OnConnectionStateChange -= Client_OnConnectionStateChange;
            _viewModel.RealtimeClient.OnDataReceived -= ClientOnDataReceived;
            _viewModel.RealtimeClient.OnConfirmationData -= ClientOnConfirmationData;
            _viewModel.RealtimeClient.OnStationChange -= ClientOnStationChange;
            _viewModel.RealtimeClient.OnBidAcknowledge -= Client_OnBidAcknowledge;
            _viewModel.RealtimeClient.OnRideTick -= ClientOnRideTick;
            _viewModel.RealtimeClient.OnRequireEventLogDump -= ClientOnRequireEventLogDump;
        }

        /// <summary>
        /// OnBid and OnChangeBid get anonymous lambdas that -= cannot remove. Orders.ClearEvents is
        /// what drops them, so it has to run before re-adding.
        /// </summary>
        private void RegisterOrderEvents()
        {
            if (_viewModel?.Orders == null)
            {
                return;
            }

            _viewModel.Orders.ClearEvents();
            _viewModel.Orders.PropertyChanged += OrdersOnPropertyChanged;

            _viewModel.Orders.OnBid += async (args) => await OrderBidAsync(args);
            _viewModel.Orders.OnChangeBid += async (args) => await OrderBidChangeAsync(args);
        }

        private void ClearOrderEvents()
        {
            if (_viewModel?.Orders == null)
            {
                return;
            }

            _viewModel.Orders.ClearEvents();
        }

        /// <summary>
        /// On disconnect it beeps, stamps the UTC time and starts the 5 s check. A reconnect clears
        /// the stamp, and the next tick stops the timer and closes the dialog.
        /// </summary>
        private void Client_OnConnectionStateChange(object sender, EventArgs e)
        {
            if (!_viewModel.RealtimeClient.IsConnected)
            {
                _optionNotAvailablePlayer?.Start();
                _viewModel.ServerConnectionDownTimestamp = DateTime.UtcNow;
                _serverConnectionDownTimer.Start();
            }
            else
            {
                _viewModel.ServerConnectionDownTimestamp = null;
            }
        }

        /// <summary>
        /// A server request for logs is passed on to the activity, which sends the dump.
        /// </summary>
        private async void ClientOnRequireEventLogDump(object sender, string e)
        {
            await this.MainActivity.SendEventLogDump();
        }

        /// <summary>
        /// Reports device network changes. The label turns red while offline, and the 7.5 s timer
        /// opens the dialog on its first tick, since about 7.5 s has passed and that is over the 7
        /// s threshold. The log entry is written at once, outside the UI post.
        /// </summary>
        public void UpdateConnectionStatus(bool isConnected)
        {
            Activity?.RunOnUiThread(() =>
            {
                _networkStateText?.SetTextColor(isConnected ? NormalUITextColor : Color.Red);
                if (!isConnected)
                {
                    _optionNotAvailablePlayer?.Start();
                    _viewModel.ConnectionDownTimestamp = DateTime.UtcNow;
                    _connectionDownTimer.Start();
                }
                else
                {
                    _viewModel.ConnectionDownTimestamp = null;
                }
            });
            this.SaveLogEntry(LogEntryType.NetworkAvailability, isConnected ? "Conectat" : "Deconectat", string.Empty);
        }

        /// <summary>
        /// Shows the detail screen for a confirmed order. If popping the back stack throws, for
        /// example because state was already saved, the order goes to the activity's background
        /// handler instead.
        /// </summary>
        public void StartNavigationForCurrentOrder(SavedOrder saved)
        {
            FragmentTransaction transaction = (MainActivity.SupportFragmentManager).BeginTransaction();
            try
            {
                var currentFragment = MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
                // When an expanded detail fragment hid the action bar, it is shown again before
                // the stack is rebuilt.
                if (currentFragment is CurrentOrderDetailFragment currentOrderDetailFragment && currentOrderDetailFragment.IsExpanded && !MainActivity.SupportActionBar.IsShowing)
                {
                    MainActivity.SupportActionBar.Show();
                }

                // Pops until one entry remains, so the new detail screen sits one level above the
                // base entry rather than piling up.
                while (MainActivity.SupportFragmentManager.BackStackEntryCount > 1)
                {
                    MainActivity.SupportFragmentManager.PopBackStackImmediate();
                }
            }
            catch
            {
                MainActivity.ReceivedConfirmationFromBackground(saved);
                return;
            }

            transaction.AddToBackStack(null);

            transaction.Replace(Resource.Id.fragmentContainer, new CurrentOrderDetailFragment(saved, false));
            
            // Committed allowing state loss, since a confirmation can arrive while the activity is
            // stopping.
            transaction.CommitAllowingStateLoss();
        }

        /// <summary>
        /// Opens one saved message. If the back stack holds more than one entry, one is popped,
        /// asynchronously, before the replacement is added.
        /// </summary>
        public void StartNavigationForCurrentMessage(SavedMessage message)
        {
            FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();

            if (Activity.SupportFragmentManager.BackStackEntryCount > 1)
            {
                Activity.SupportFragmentManager.PopBackStack();
            }

            transaction.AddToBackStack(null);

            transaction.Replace(Resource.Id.fragmentContainer, new MessageFragment() { SavedMessage = message });
            transaction.Commit();
        }

        /// <summary>
        /// Handles a new ride offer. It is logged and tracked before any filter, so the log shows
        /// dropped rides too. Rides are dropped when notifications are off or a ride is confirmed.
        /// A repeat of the subscribed ride is merged silently. Other rides get a sound, a widget
        /// when the app is not in the foreground, and a row.
        /// </summary>
        private void ClientOnDataReceived(object sender, OrderData data)
        {
            Android.Util.Log.Info("order_propagation", $"Order data received (Handler)");
            TrackEvent("ClientDataReceived", new Dictionary<string, string>
                {
                    { "RideIdentifier", data.Identifier },
                    { "Conditions", $"AllowNotifications: {AllowNotifications}, Subscribed: {_viewModel.Orders.Subscribed}, Confirmed: {_viewModel.Orders.IsConfirmed}" }
                });

            this.SaveLogEntry(LogEntryType.RideReceived, data.Identifier, $"Stație: {(data.InStation ? _viewModel.CurrentStationInfo?.StationName ?? "În stație" : "La liber")}\r\nPermite notificări: {DisplayBoolValue(AllowNotifications)}\r\nÎnscris la o comandă: {DisplayBoolValue(_viewModel.Orders.Subscribed)}\r\nAdresă: {data.Address}");

            if (!AllowNotifications)
            {
                Android.Util.Log.Info("order_propagation", $"Order data received - Notifications not allowed (Handler)");
                return;
            }

            if (_viewModel.Orders.IsConfirmed)
            {
                Android.Util.Log.Info("order_propagation", $"Order data received - Confirmed (Handler)");
                return;
            }

            // The server resent data for the ride already bid on. It is re-added and subscribed
            // again, with no sound and no widget.
            if (_viewModel.Orders.Subscribed && _viewModel.Orders.SubscribedOrder.Identifier == data.Identifier)
            {
                Activity.RunOnUiThread(() =>
                {
                    _viewModel.Orders.AddOrder(data, ApplicationKey);
                    _viewModel.Orders.SubscribeOrder(data.Identifier, "ClientOnDataReceived - Subscribed & Identifier match");
                });

                return;
            }

            // GetMyMemoryState fills in this process's importance. Anything other than Foreground
            // counts as background and gets the overlay widget.
            ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(myProcess);

            if (myProcess.Importance != Importance.Foreground)
            {
                Activity.RunOnUiThread(() =>
                {
                    DisplayFloatingWidget(data);
                });
            }

            // The sound plays in foreground and background alike. The in-station flag picks the
            // player.
            PlaySound(data.InStation);

            // The collection backs the adapter, so changes are posted to the UI thread.
            Activity.RunOnUiThread(() =>
            {
                _viewModel.Orders.AddOrder(data, ApplicationKey);
            });
        }

        /// <summary>
        /// Replays a ride the activity kept across its recreation. The ride is added and subscribed
        /// unless already subscribed, then confirmed unless a confirmation exists, then cleared
        /// from the activity.
        /// </summary>
        public void ProcessPendingRide()
        {
            var order = this.MainActivity?.RecreationPendingRide;
            if (order == null) 
            {
                return;
            }

            Activity.RunOnUiThread(() =>
            {
                if (!_viewModel.Orders.Subscribed || _viewModel.Orders.SubscribedOrder.Identifier != order.Identifier)
                {
                    _viewModel.Orders.AddOrder(order, ApplicationKey);
                    _viewModel.Orders.SubscribeOrder(order.Identifier, "ProcessPendingRide - Subscribed & Identifier match");
                }

                if (!_viewModel.Orders.IsConfirmed)
                {
                    _viewModel.Orders.ConfirmOrder(order.Identifier);
                }

                this.MainActivity.RecreationPendingRide = null;
            });
        }

        /// <summary>
        /// Shows a ride over other apps through FloatingWindowService. It needs the "notifications"
        /// Essentials preference, which is separate from state.AllowNotifications, and on API 23+
        /// the overlay permission. Without the preference it shows an in-app banner.
        /// </summary>
        private void DisplayFloatingWidget(OrderData data)
        {
            bool allowNotifications = Preferences.Get("notifications", false);
            if (allowNotifications)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    if (!Settings.CanDrawOverlays(_mainActivity))
                    {
                        Toast.MakeText(_mainActivity, "Nu se poate afișa cursa din fundal - lipsă permisiune!", ToastLength.Long).Show();
                        return;
                    }
                }

                Intent intent = new Intent(_mainActivity, typeof(FloatingWindowService));

                intent.PutExtra("clientName", data.ClientName);
                intent.PutExtra("distance", data.FormattedDistance);
                intent.PutExtra("address", data.Address);
                intent.PutExtra("identifier", data.Identifier);
                intent.PutExtra("comments", data.Comments);
                intent.PutExtra("initiatorType", data.InitiatorType);
                intent.PutExtra("inStation", data.InStation);
                intent.PutExtra("subscribed", _viewModel.Orders.Subscribed);
                intent.PutExtra("option", data.Option);
                intent.PutExtra("textSize", _viewModel.State.TextSize);
                intent.PutExtra("confirmationMessage", data.ConfirmationMessage);
                intent.PutExtra("ackReceived", data.AckReceived);
                intent.PutExtra("ackResolution", data.AckResolution);
                intent.PutExtra("ackMessage", data.AckMessage);
                intent.PutExtra("widgetTop", _viewModel.State.WidgetTop);

                try
                {
                    MainActivity.StartService(intent);
                    // The widget keeps tracking its current ride until that ride ends. For
                    // example, with ride A shown and live, B's intent reaches the service but
                    // WidgetRideIdentifier stays A; once A expires, the next ride C takes over.
                    if (_viewModel.WidgetRideIdentifier == null || _widgetRideExpired || _widgetRideCancelled || _widgetRideSold) 
                    {
                        _viewModel.WidgetRideIdentifier = data.Identifier;
                        _widgetRideExpired = false;
                        _widgetRideCancelled = false;
                        _widgetRideSold = false;
                    }
                }
                catch (Java.Lang.IllegalStateException)
                {
                    Toast.MakeText(_mainActivity, "Aplicația nu poate rula în fundal din cauza unei restricții a telefonului. Verificați modul de optimizare al bateriei și eliminați restricțiile.", ToastLength.Long).Show();
                }
            }
            else
            {
                if (_messageText != null)
                {
                    _messageText.Text = "Activați notificările în fundal";
                }

                if (_messageLayout != null)
                {
                    _messageLayout.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Shows the banner with no message attached. Its click handler opens
        /// CurrentReceivedMessage only if one was set.
        /// </summary>
        public void DisplayNewAnouncementMarker()
        {
            _messageText.Text = "Anunț nou";
            _messageLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Countdown ticks are applied only while notifications are allowed and the last fragment
        /// in the manager is a HomeFragment.
        /// </summary>
        private void ClientOnRideTick(object sender, UpdateRideResponseModel e)
        {
            if (!AllowNotifications)
            {
                return;
            }

            var currentFragment = Activity?.SupportFragmentManager?.Fragments.Last();
            if (!(currentFragment is HomeFragment))
            {
                return;
            }

            Activity?.RunOnUiThread(() => _viewModel.Orders.TickRide(e));
        }

        private void Client_OnBidAcknowledge(object sender, NotifyAcknowledgeBidResponseModel e)
        {
            Activity?.RunOnUiThread(() => _viewModel.Orders.AcknowledgeOrder(e));
        }

        /// <summary>
        /// Handles the server's decision on a ride. The "[CANCEL]" driver id is ignored. Our own id
        /// confirms the subscribed ride, or asks for a resend if nothing is subscribed. Any other
        /// id removes the ride.
        /// </summary>
        private void ClientOnConfirmationData(object sender, NotifyConfirmBidderResponseModel confirmedBidderNotification)
        {
            if (confirmedBidderNotification.DriverUserId == "[CANCEL]")
            {
                return;
            }

            Activity?.RunOnUiThread(async () =>
            {
                TrackEvent("ClientConfirmationData", new Dictionary<string, string>
                {
                    { "RideIdentifier", confirmedBidderNotification.RideIdentifier },
                    { "DriverUserId", confirmedBidderNotification.DriverUserId },
                    { "CabLabel", confirmedBidderNotification.CabLabel },
                    { "Reason", confirmedBidderNotification.Reason },
                    { "Additional", confirmedBidderNotification.AdditionalReason },
                    { "Subscribed", _viewModel?.Orders?.Subscribed.ToString() },
                    { "SubscribedRideId", _viewModel?.Orders?.SubscribedOrder?.Identifier }
                });

                if (confirmedBidderNotification.DriverUserId == _viewModel.State.RegistrationCode)
                {
                    if (!_viewModel.Orders.Subscribed)
                    {
                        await _viewModel.RealtimeClient.AskForConfirmationResending();
                        return;
                    }

                    _viewModel.Orders.ConfirmOrder(confirmedBidderNotification.RideIdentifier);
                }
                else
                {
                    // The second argument is true when the ride was cancelled or no driver was
                    // named. With AllowAssignmentObservation on, and the ride not cancelled, the
                    // reason gains the winner's cab label, for example "taken" and label 7 give
                    // "taken (7)".
                    _viewModel.Orders.RemoveOrder(
                        confirmedBidderNotification.RideIdentifier,
                        confirmedBidderNotification.IsCancelled || string.IsNullOrWhiteSpace(confirmedBidderNotification.DriverUserId),
                        _viewModel.State.AllowAssignmentObservation && !confirmedBidderNotification.IsCancelled
                           ? $"{confirmedBidderNotification.Reason} ({confirmedBidderNotification.CabLabel})" : confirmedBidderNotification.Reason);
                }
            });
        }

        /// <summary>
        /// Dispatches collection notifications on the UI thread. Confirmed and cancelled both go to
        /// UpdateNavigationModeAsync, which decides by IsConfirmed which case applies.
        /// </summary>
        private void OrdersOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            Activity.RunOnUiThread(async () =>
            {
                switch (propertyChangedEventArgs.PropertyName)
                {
                    case OrdersNotificationType.ConfirmedOrder:
                    case OrdersNotificationType.CancelledOrder:
                        await UpdateNavigationModeAsync();
                        break;
                    case OrdersNotificationType.OrderExpiration:
                        ExpireFloatingOrders();
                        break;
                    case OrdersNotificationType.DismissOrders:
                        DismissFloatingOrders();
                        break;
                }
            });
        }

        /// <summary>
        /// Runs only while the widget shows a ride. It sends the comma-joined ids of rides whose
        /// countdown reached 0, for example A at 0 s and B at 12 s give "A", along with the widget
        /// ride's acknowledgement data.
        /// </summary>
        private void ExpireFloatingOrders()
        {
            if (string.IsNullOrWhiteSpace(_viewModel.WidgetRideIdentifier))
            {
                return;
            }

            var orders = _viewModel.Orders?.Orders.ToList();
            var expiredIdentifiers = orders?
                .Where(o => o.CurrentSeconds == 0)?
                .Select(o => o.Identifier);

            Intent intent = new Intent(_mainActivity, typeof(FloatingWindowService));
            intent.PutExtra("update", true);
            intent.PutExtra("expire", true);
            intent.PutExtra("identifiers", string.Join(',', expiredIdentifiers));
            intent.PutExtra("widgetTop", _viewModel.State.WidgetTop);
            var order = orders.FirstOrDefault(o => o.Identifier == _viewModel.WidgetRideIdentifier);
            if (order != null)
            {
                intent.PutExtra("confirmationMessage", order.ConfirmationMessage);
                intent.PutExtra("ackReceived", order.AckReceived);
                intent.PutExtra("ackResolution", order.AckResolution);
                intent.PutExtra("ackMessage", order.AckMessage);
            }
            // Marking the widget's own ride as expired lets the next background ride take over the
            // widget.
            if (expiredIdentifiers.Any(e => e == _viewModel.WidgetRideIdentifier))
            {
                _widgetRideExpired = true;
            }

            MainActivity.StartService(intent);
        }

        /// <summary>
        /// Stops the widget once its ride has left the collection. Rides still present keep it
        /// open.
        /// </summary>
        private void DismissFloatingOrders()
        {
            if (string.IsNullOrWhiteSpace(_viewModel.WidgetRideIdentifier))
            {
                return;
            }

            var orders = _viewModel.Orders.Orders;
            if (!orders.Any(o => o.Identifier == _viewModel.WidgetRideIdentifier))
            {
                MainActivity.StopService(new Intent(_mainActivity, typeof(FloatingWindowService)));
                _viewModel.WidgetRideIdentifier = null;
            }
        }

        /// <summary>
        /// Like ExpireFloatingOrders, but for cancelled and sold rides. The two LINQ queries are
        /// lazy, so string.Join and Any each re-read the current collection.
        /// </summary>
        private void MarkCancelledAndSoldFloatingOrders()
        {
            if (string.IsNullOrWhiteSpace(_viewModel.WidgetRideIdentifier))
            {
                return;
            }

            var cancelledIdentifiers = _viewModel.Orders.Orders.Where(o => o.IsCancelled).Select(o => o.Identifier);

            Intent intent = new Intent(_mainActivity, typeof(FloatingWindowService));
            intent.PutExtra("update", true);
            intent.PutExtra("cancel", true);
            intent.PutExtra("identifiers", string.Join(',', cancelledIdentifiers));
            intent.PutExtra("subscribed", _viewModel.Orders.Subscribed);
            intent.PutExtra("widgetTop", _viewModel.State.WidgetTop);

            var order = _viewModel.Orders?.Orders?.FirstOrDefault(o => o.Identifier == _viewModel.WidgetRideIdentifier);
            if (order != null)
            {
                intent.PutExtra("confirmationMessage", order.ConfirmationMessage);
                intent.PutExtra("ackReceived", order.AckReceived);
                intent.PutExtra("ackResolution", order.AckResolution);
                intent.PutExtra("ackMessage", order.AckMessage);
            }

            var soldIdentifiers = _viewModel.Orders.Orders.Where(o => o.IsSold).Select(o => o.Identifier);
            intent.PutExtra("soldIdentifiers", string.Join(',', soldIdentifiers));

            if (cancelledIdentifiers.Any(e => e == _viewModel.WidgetRideIdentifier))
            {
                _widgetRideCancelled = true;
            }
            if (soldIdentifiers.Any(e => e == _viewModel.WidgetRideIdentifier))
            {
                _widgetRideSold = true;
            }

            MainActivity.StartService(intent);
        }

        /// <summary>
        /// Builds a sample ride with a 10 s participation limit and sends it only through the
        /// widget path. The order collection is left untouched.
        /// </summary>
        private void DisplayTestNotification()
        {
            Activity.RunOnUiThread(() =>
                 {
                     var orderTest = new OrderData
                     {
                         Identifier = Guid.NewGuid().ToString(),
                         Address = "Str. Test de test, nr. 2A Bl B44C Sc. A (intr. prin spate)",
                         ClientName = "Georgescu",
                         Comments = "Observații test",
                         InStation = true,
                         DistanceInfo = new DistanceInfo
                         {
                             InStationDistance = 300,
                             InStationDuration = 75,
                             DeviceDistances = new List<DeviceDistanceInfo>
                             {
                                 new DeviceDistanceInfo { DeviceAppCode = _viewModel.State.RegistrationCode, RoutedDistance = 350, RoutedDuration = 80, StraightDistance = 200 }
                             }
                         },
                         InitiatorType = "dispatch-operator",
                         ParticipatingLimit = DateTime.UtcNow.AddSeconds(10)
                     };

                     DisplayFloatingWidget(orderTest);
                 });
        }

        private void ClearStatus()
        {
            _toolbar.SetBackgroundResource(Resource.Color.material_darkteal);
        }

        /// <summary>
        /// On confirmation the steps run in this order: take and clear the subscription, stop
        /// offers, keep only the confirmed ride, save it, acknowledge it to the server, open the
        /// detail screen, then update listening status and stop the widget. Without a confirmation,
        /// the widget is told about cancelled and sold rides and the cancel sound plays.
        /// </summary>
        private async Task UpdateNavigationModeAsync()
        {
            try
            {
                if (_viewModel?.Orders?.IsConfirmed == true)
                {
                    var savedSubscribedOrder = _viewModel?.Orders?.SubscribedOrder;
                    if (savedSubscribedOrder == null)
                    {
                        return;
                    }

                    var lastRideIdentifier = savedSubscribedOrder.Identifier;
                    // Cleared before any awaits, so events arriving meanwhile no longer see a
                    // pending subscription.
                    _viewModel.Orders.SubscribedOrder = null;
                    Analytics.TrackEvent("ClearSubscribedOrder", new Dictionary<string, string>
                    {
                        { "UserId", _viewModel.State.RegistrationCode },
                        { "RideIdentifier", lastRideIdentifier },
                        { "MethodName", "UpdateNavigationModeAsync" },
                    });

                    ClearStatus();
                    PlayConfirmSound();
                    // Turns offers off locally. The server learns of it through
                    // UpdateListeningStatusAsync further down.
                    _viewModel.State.AllowNotifications = false;
                    _viewModel.Orders.ClearOrders(lastRideIdentifier);

                    // The last argument is true for rides not raised by a dispatch operator, or
                    // for any ride with an exact location.
                    var saved = SaveOrder(savedSubscribedOrder.ClientName, savedSubscribedOrder.Identifier, savedSubscribedOrder.Address,
                        savedSubscribedOrder.Comments, savedSubscribedOrder.Option, savedSubscribedOrder.SpecifiedMinutes, savedSubscribedOrder.Latitude, savedSubscribedOrder.Longitude,
                        savedSubscribedOrder.InitiatorType != "dispatch-operator" || savedSubscribedOrder.HasExactLocation);

                    SaveLogEntry(LogEntryType.RideConfirmation, savedSubscribedOrder.Identifier, $"Comandă confirmată");

                    // Awaited before navigating. If it throws, the outer catch shows the error
                    // dialog and the detail screen is not opened.
                    await _viewModel.RealtimeClient.AcknowledgeConfirmationAsync(savedSubscribedOrder.Identifier, _viewModel.State.RegistrationCode);

                    StartNavigationForCurrentOrder(saved);

                    _viewModel.WidgetRideIdentifier = null;
                    try
                    {
                        await _viewModel.RealtimeClient.UpdateListeningStatusAsync(ApplicationKey, AllowNotifications);
                        MainActivity.StopService(new Intent(_mainActivity, typeof(FloatingWindowService)));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                else
                {
                    MarkCancelledAndSoldFloatingOrders();
                    _rideCancelPlayer?.Start();
                }

                Activity.InvalidateOptionsMenu();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "MainActivity", GetNullState(MainActivity) },
                    { "_viewModel.Orders", GetNullState(_viewModel?.Orders) },
                    { "_viewModel.Orders?.SubscribedOrder", GetNullState(_viewModel?.Orders?.SubscribedOrder) }
                };

                Crashes.TrackError(ex, properties);

                // The only user-visible sign of a failed confirmation: a dialog with a single OK
                // button that just closes.
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(MainActivity);
                builder
                   .SetTitle("Eroare")
                   ?.SetMessage("A intervenit o eroare la confirmarea comenzii. Verificați cu dispeceratul folosind sistemul de mesaje.")
                   ?.SetPositiveButton("OK", (sender, args) =>
                   {
                   });
                builder.Show();
            }
        }

        /// <summary>
        /// Keeps a rolling JSON log in shared preferences. Entries older than 14 days are dropped
        /// on each write. If the stored JSON cannot be read, the list starts empty and the old
        /// content is overwritten. Commit writes synchronously.
        /// </summary>
        private void SaveLogEntry(LogEntryType type, string value, string details)
        {
            var preferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            var json = preferences?.GetString(ApplicationStrings.ApplicationLogEntries, string.Empty);
            var logEntries = new List<LogEntry>();

            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    logEntries = JsonSerializer.Deserialize<List<LogEntry>>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<LogEntry>();
                }
                catch
                {
                    // deserialize issue
                }
            }

            logEntries.RemoveAll(e => e.Timestamp < DateTime.UtcNow.AddDays(-14));

            var currentEntry = new LogEntry { Timestamp = DateTime.UtcNow, Type = type, Value = value, Details = details };

            logEntries.Add(currentEntry);

            var edit = preferences?.Edit();
            edit?.PutString(ApplicationStrings.ApplicationLogEntries, JsonSerializer.Serialize(logEntries));
            edit?.Commit();
        }

        private string DisplayBoolValue(bool value)
        {
            return value ? "Da" : "Nu";
        }

        /// <summary>
        /// Appends the confirmed order to a JSON history in shared preferences. When more than 35
        /// are stored, only the last 25 are kept before appending, so 36 stored become 26, while 35
        /// stored grow to 36.
        /// </summary>
        private SavedOrder SaveOrder(string name, string code, string address, string comments, string option, short minutes, decimal latitude, decimal longitude, bool hasExactLocation)
        {
            var preferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            var json = preferences?.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);
            var evnolioOrders = new List<SavedOrder>();

            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    var savedOrders = JsonSerializer.Deserialize<List<SavedOrder>>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (savedOrders != null && savedOrders.Count > 35)
                    {
                        savedOrders = savedOrders.TakeLast(25).ToList();
                    }

                    evnolioOrders = savedOrders ?? new List<SavedOrder>();
                }
                catch
                {
                    // deserialize issue
                }
            }

            var currentOrder = new SavedOrder
            {
                Timestamp = DateTime.UtcNow,
                Code = code,
                Name = name,
                Address = address,
                Comments = comments,
                Option = option,
                Minutes = minutes,
                Latitude = latitude,
                Longitude = longitude,
                HasExactLocation = hasExactLocation,
                AppVersionCode = VersionExtensions.GetVersionCode()
            };

            evnolioOrders.Add(currentOrder);

            var edit = preferences?.Edit();
            edit?.PutString(ApplicationStrings.ApplicationOrdersLog, JsonSerializer.Serialize(evnolioOrders));
            edit?.Commit();

            return currentOrder;
        }

        private void PlaySound(bool isInStation)
        {
            // The in-station flag from the ride picks between the two configurable bid sounds. A
            // null player stays silent.
            if (isInStation)
            {
                _bidRequestPlayer?.Start();
            }
            else
            {
                _bidRequestNoStationPlayer?.Start();
            }
        }

        private void PlayConfirmSound()
        {
            _rideConfirmPlayer?.Start();
        }

        /// <summary>
        /// Ignores fixes until the app is registered, activated and not deactivated. It then
        /// filters by accuracy, sends the position when it moved more than 5 m or 30 s passed,
        /// moves the marker past 10 m or 30 s, and stores the fix as the new reference.
        /// </summary>
        public async Task LocationChangedAsync(Android.Locations.Location location)
        {
            // save method call from background
            if (location == null || MainActivity == null || MainActivity.State == null || MainActivity.State.IsDeactivated || !MainActivity.State.IsRegistered || !MainActivity.State.IsActivated)
            {
                return;
            }

            float speed = 0f;
            bool hasSpeed = false;
            try
            {
                speed = location.Speed;
                hasSpeed = location.HasSpeed;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"location", GetNullState(location)}
                });
            }

            // Parses as (HasAccuracy and about 0) or over 30 m, which turns the indicator red.
            // Inside, a fix at about 0 or over 50 m is dropped unless 30 s have passed. For
            // example, 40 m is kept in red, and 60 m is dropped until the 30 s mark.
            if (location.HasAccuracy && Math.Abs(location.Accuracy) < 0.1
                || location.Accuracy > 30)
            {
                _locationStrengthText.SetTextColor(Color.Red);
                if (!IsLocationCacheExpired() && (Math.Abs(location.Accuracy) < 0.1 || location.Accuracy > 50))
                {
                    return;
                }
            }
            else
            {
                _locationStrengthText.SetTextColor(NormalUITextColor);
            }

            // Distances are measured against state's last stored fix, not against the last fix
            // sent, so slow drift is sent once it adds up past 5 m.
            if (IsDistanceOutOfRange(location, _viewModel.State.LastLocation, 5) || IsLocationCacheExpired())
            {
                // From API 31 the Mock property replaces IsFromMockProvider for detecting
                // simulated locations.
                var locationIsMock = Build.VERSION.SdkInt >= BuildVersionCodes.S ? location.Mock : location.IsFromMockProvider;
                await _viewModel.RealtimeClient.UpdatePositionAsync(ApplicationKey, location.Latitude, location.Longitude, locationIsMock, location.Accuracy, speed, hasSpeed, AllowNotifications);
            }

            if (IsDistanceOutOfRange(location, _viewModel.State.LastLocation, 10) || IsLocationCacheExpired())
            {
                MoveMarker(location);
            }

            // The timestamp resets only when it has expired. The 30 s rhythm thus runs from the
            // last forced update, not from each distance-triggered send.
            if (IsLocationCacheExpired())
            {
                ResetLocationCache();
            }

            // Stored on the activity's state, which the view model's State is assigned from in
            // OnCreate, OnCreateView and ReloadState.
            MainActivity.State.LastLocation = location;
        }

        /// <summary>
        /// A missing fix on either side counts as out of range, so the first fix always passes.
        /// Location.DistanceTo returns meters.
        /// </summary>
        private bool IsDistanceOutOfRange(Android.Locations.Location newLocation, Android.Locations.Location lastLocation, float distanceTolerance)
        {
            if (newLocation == null)
            {
                return true;
            }

            if (lastLocation == null)
            {
                return true;
            }

            return newLocation.DistanceTo(lastLocation) > distanceTolerance;
        }

        private bool IsLocationCacheExpired()
        {
            return (DateTime.UtcNow - _lastLocationSent).TotalSeconds > 30;
        }

        private void ResetLocationCache()
        {
            _lastLocationSent = DateTime.UtcNow;
        }

        /// <summary>
        /// Rebuilds the map area for the current settings. With the map off, it swaps in an empty
        /// fragment and colors the frame for the theme. With no map yet, it adds a map fragment
        /// whose OnMapReady calls back here. Otherwise it applies the light or dark style.
        /// </summary>
        public void SetMapStyle()
        {
            // Child fragment transactions need the fragment to be attached. Calls arriving from
            // receivers after detach are ignored.
            if (!IsAdded || IsDetached)
            {
                return;
            }

            if (!_viewModel.State.DisplayMap)
            {
                FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                var fragment = new Fragment();
                transaction.Replace(Resource.Id.homeFrameLayout, fragment);

                transaction.CommitAllowingStateLoss();

                _googleMap = null;
                _insideHomeFrameLayout.SetBackgroundColor(DisplayLight ? Color.White : Color.Black);

                MarkToolbarAccordingly();
                return;
            }

            if (_googleMap == null)
            {
                FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                SupportMapFragment mapFragment = SupportMapFragment.NewInstance(new GoogleMapOptions());
                transaction.Replace(Resource.Id.homeFrameLayout, mapFragment);
                transaction.CommitAllowingStateLoss();

                mapFragment.GetMapAsync(this);
                return;
            }

            _googleMap.MapType = GoogleMap.MapTypeNormal;

            if (DisplayLight)
            {
                // An empty style array brings back the default light styling after a dark one.
                _googleMap.SetMapStyle(new MapStyleOptions("[]"));
                return;
            }

            // The dark theme applies this inline style JSON. The bool result of SetMapStyle is not
            // checked.
            _googleMap.SetMapStyle(new MapStyleOptions("[\n  {\n    \"elementType\": \"geometry\",\n    \"stylers\": [\n      {\n        \"color\": \"#242f3e\"\n      }\n    ]\n  },\n  {\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#746855\"\n      }\n    ]\n  },\n  {\n    \"elementType\": \"labels.text.stroke\",\n    \"stylers\": [\n      {\n        \"color\": \"#242f3e\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"administrative.locality\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#d59563\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"poi\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#d59563\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"poi.park\",\n    \"elementType\": \"geometry\",\n    \"stylers\": [\n      {\n        \"color\": \"#263c3f\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"poi.park\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#6b9a76\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"road\",\n    \"elementType\": \"geometry\",\n    \"stylers\": [\n      {\n        \"color\": \"#38414e\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"road\",\n    \"elementType\": \"geometry.stroke\",\n    \"stylers\": [\n      {\n        \"color\": \"#212a37\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"road\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#9ca5b3\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"road.highway\",\n    \"elementType\": \"geometry\",\n    \"stylers\": [\n      {\n        \"color\": \"#746855\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"road.highway\",\n    \"elementType\": \"geometry.stroke\",\n    \"stylers\": [\n      {\n        \"color\": \"#1f2835\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"road.highway\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#f3d19c\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"transit\",\n    \"elementType\": \"geometry\",\n    \"stylers\": [\n      {\n        \"color\": \"#2f3948\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"transit.station\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#d59563\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"water\",\n    \"elementType\": \"geometry\",\n    \"stylers\": [\n      {\n        \"color\": \"#17263c\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"water\",\n    \"elementType\": \"labels.text.fill\",\n    \"stylers\": [\n      {\n        \"color\": \"#515c6d\"\n      }\n    ]\n  },\n  {\n    \"featureType\": \"water\",\n    \"elementType\": \"labels.text.stroke\",\n    \"stylers\": [\n      {\n        \"color\": \"#17263c\"\n      }\n    ]\n  }\n]"));
        }

        /// <summary>
        /// MyLocationEnabled needs location permission to have been granted, or the Maps SDK throws
        /// a SecurityException.
        /// </summary>
        private void SetUpMap()
        {
            _googleMap.MyLocationEnabled = true;
            _googleMap.TrafficEnabled = false;
            _googleMap.UiSettings.ZoomControlsEnabled = false;
            _googleMap.UiSettings.ZoomGesturesEnabled = true;
            _googleMap.BuildingsEnabled = false;

            // Marking marker clicks as handled stops the default behaviour of centering the camera
            // and opening an info window.
            _googleMap.MarkerClick += (object sender, GoogleMap.MarkerClickEventArgs e) =>
            {
                e.Handled = true;
            };

            SetMapStyle();
        }

        /// <summary>
        /// Keeps the map, configures it, and centers on state's last location if there is one.
        /// OnStart and LocationChangedAsync still move the marker later.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            _googleMap = googleMap;

            SetUpMap();

            // The first camera move goes to the last known state location, once there is one.
            if (_viewModel.State.LastLocation != null)
            {
                _googleMap?.AnimateCamera(GetUpdateCommand(_viewModel.State.LastLocation), 1500, null);
            }
            MarkToolbarAccordingly();
        }

        /// <summary>
        /// Reveals the map frame and hides the loading spinner on the first position or station
        /// update. Later calls return early.
        /// </summary>
        private void ShowMapIfNeeded()
        {
            if (_insideHomeFrameLayout.Visibility == ViewStates.Visible)
            {
                return;
            }

            _insideHomeFrameLayout.Visibility = ViewStates.Visible;
            _loadingMapProgressBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Builds a camera update at fixed zoom 14.5 on the given point.
        /// </summary>
        private static CameraUpdate GetUpdateCommand(Android.Locations.Location location)
        {
            CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
            builder.Target(new LatLng(location.Latitude, location.Longitude));
            builder.Zoom(14.5f);
            CameraPosition cameraPosition = builder.Build();
            return CameraUpdateFactory.NewCameraPosition(cameraPosition);
        }

        /// <summary>
        /// Redraws the driver marker, and moves the camera only when the map has no target or the
        /// target is more than 250 m away. For example, 300 m animates over 1.5 s, while 100 m
        /// moves only the marker. The location is saved to the view model first, so OnStart can
        /// redraw it even if drawing fails.
        /// </summary>
        private void MoveMarker(Android.Locations.Location location)
        {
            MarkerOptions markerOptions = null;
            BitmapDescriptor icon = null;
            _viewModel.LastKnownLocation = location;
            try
            {
                markerOptions = new MarkerOptions();

                icon = BitmapDescriptorFactory.FromResource(Resource.Drawable.ic_center_location_foreground);

                markerOptions.SetTitle(_viewModel.State.CabIdentifier);
                markerOptions.SetPosition(new LatLng(location.Latitude, location.Longitude));
                markerOptions.SetIcon(icon);

                // The old marker is removed before the new one is added, so at most one position
                // marker is drawn.
                _centerMarker?.Remove();

                LatLng target = _googleMap?.CameraPosition?.Target;
                if (target == null)
                {
                    _googleMap?.AnimateCamera(GetUpdateCommand(location), 1500, null);
                }
                else
                {
                    var currentLocation = new Android.Locations.Location("gps");
                    currentLocation.Latitude = target.Latitude;
                    currentLocation.Longitude = target.Longitude;

                    var movementDistance = currentLocation.DistanceTo(location);
                    if (movementDistance > 250)
                    {
                        _googleMap?.AnimateCamera(GetUpdateCommand(location), 1500, null);
                    }
                }

                // Returns null while there is no map, leaving _centerMarker null until a map
                // exists.
                _centerMarker = _googleMap?.AddMarker(markerOptions);

                ShowMapIfNeeded();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "location", GetNullState(location) },
                    { "markerOptions", GetNullState(markerOptions) },
                    { "bitmapDescriptor", GetNullState(icon) },
                    { "MainActivity", GetNullState(MainActivity) },
                    { "_viewModel.State", GetNullState(_viewModel.State) },
                    { "_viewModel.State.CabIdentifier", _viewModel.State?.CabIdentifier },
                    { "_centerMarker", GetNullState(_centerMarker) },
                    { "_googleMap", GetNullState(_googleMap) }
                };

                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Crash properties only say whether a value exists, never its contents.
        /// </summary>
        private string GetNullState(object o)
        {
            return o == null ? "null" : @"not null";
        }

        /// <summary>
        /// Prefixes every analytics event with UserId. Callers must not pass a "UserId" key, since
        /// Dictionary.Add would throw ArgumentException on the duplicate.
        /// </summary>
        private void TrackEvent(string eventTitle, IDictionary<string, string> values = null)
        {
            var properties = new Dictionary<string, string>
            {
                { "UserId", ApplicationKey }
            };

            if (values != null)
            {
                foreach (var value in values)
                {
                    properties.Add(value.Key, value.Value);
                }
            }

            Analytics.TrackEvent(eventTitle, properties);
        }

        /// <summary>
        /// Recolors the three indicators for the current theme and records the theme for
        /// IsRefreshHomeUINeeded.
        /// </summary>
        public void ChangeLabelsColor()
        {
            _locationStrengthText?.SetTextColor(NormalUITextColor);
            _networkStateText?.SetTextColor(NormalUITextColor);
            _stationText?.SetTextColor(NormalUITextColor);
            _isUIDark = !DisplayLight;
        }

        private int GetCorrespondingNotificationIcon(bool isActive) => !isActive ? Resource.Drawable.ic_menu_notifications_off : Resource.Drawable.ic_menu_notifications;
        /// <summary>
        /// Active gives white. Inactive and occupied gives black. Inactive and free gives red.
        /// </summary>
        private Color GetCorrespondingNotificationIconColor(bool isActive, bool isOccupied) => !isActive ? !isOccupied ? Color.Red : Color.Black : Color.White;

        /// <summary>
        /// Flips the offer flag and clears occupied, beeps, updates the menu, toolbar and toast,
        /// then tells the server without awaiting. The server receives AllowNotifications, which
        /// stays false while a ride is confirmed.
        /// </summary>
        private void ToggleAllowNotifications()
        {
            if (_viewModel?.State != null)
            {
                _viewModel.State.AllowNotifications = !_viewModel.State.AllowNotifications;
                _viewModel.State.IsOccupied = false;
            }

            PlayConfirmSound();
            Activity?.RunOnUiThread(() =>
            {
                MarkNotificationStateOnUi();
            });

            Task.Run(async () =>
            {
                await _viewModel.RealtimeClient.UpdateListeningStatusAsync(ApplicationKey, AllowNotifications);
            });
        }

        /// <summary>
        /// Needs both the activity and the menu item. It does nothing until OnCreateMenu has run.
        /// </summary>
        private void MarkNotificationStateOnUi(bool showToast = true)
        {
            if (MainActivity == null || _toggleNotificationsMenuItem == null)
            {
                return;
            }

            MarkToggleNotificationsAccordingly();
            MarkToolbarAccordingly();

            if (showToast)
            {
                Toast.MakeText(MainActivity, AllowNotifications
                    ? "Notificările sunt activate. Aplicația va primi notificări atunci când se fac comenzi."
                    : "Notificările sunt oprite. Nu mai primiți notificări la comenzi noi.", ToastLength.Long)?.Show();
            }
        }

        private void MarkToggleNotificationsAccordingly()
        {
            _toggleNotificationsMenuItem.SetChecked(AllowNotifications);
            _toggleNotificationsMenuItem.SetIcon(GetCorrespondingNotificationIcon(AllowNotifications));
            _toggleNotificationsMenuItem.Icon.SetColorFilter(CreateBlendModeColorFilterCompat(
                    (int)GetCorrespondingNotificationIconColor(AllowNotifications, _viewModel.State.IsOccupied), SrcIn)
            );
        }

        private void MarkToolbarAccordingly()
        {
            // The title is built from the cab identifier; the subtitle and color follow the same
            // rule as the menu icon.
            _toolbar.SetAppearanceDetails("Indicativ " + _viewModel.State.CabIdentifier, GetSubtitle(AllowNotifications, _viewModel.State.IsOccupied), GetToolbarColor(AllowNotifications, _viewModel.State.IsOccupied));
        }

        public string GetSubtitle(bool allowNotifications, bool occupied)
        {
            // Offers allowed wins, then occupied, then offers off.
            return Resources.GetString(allowNotifications ? Resource.String.has_notifications : (occupied ? Resource.String.occupied : Resource.String.no_notifications));
        }

        public int GetToolbarColor(bool allowNotifications, bool occupied)
        {
            return allowNotifications ? Resource.Color.material_darkteal : (occupied ? Resource.Color.md_grey_800 : Resource.Color.androidx_core_secondary_text_default_material_lollipop);
        }

        /// <summary>
        /// Lists stationed cabs, oldest LastStationed first, each with how long ago it joined. A
        /// custom TimeSpan format prints no sign and no days, so joining 1 h 5 min 3 s ago shows
        /// "01:05:03".
        /// </summary>
        private string FormatDevices(IEnumerable<StationedDeviceInfo> devices)
        {
            var builder = new System.Text.StringBuilder();

            var currentTime = DateTime.UtcNow;
            foreach (var device in devices.OrderBy(d => d.LastStationed))
            {
                builder.AppendLine($"{device.CabLabel} ({(device.LastStationed.ToUniversalTime()).Subtract(currentTime):hh\\:mm\\:ss})");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only events for this device's app key count. A Join plays the station sound and, with
        /// home on screen, slides in the banner for 15 s. Every accepted event, Join or not,
        /// updates the station info and label.
        /// </summary>
        private void ClientOnStationChange(object sender, StationChangedEventArgs e)
        {
            if (!ApplicationKey.Equals(e.AppKey))
            {
                return;
            }

            Activity?.RunOnUiThread(() =>
            {
                if (e.ChangeType == StationedDeviceChangeType.Join)
                {
                    _stationEntryPlayer?.Start();

                    if (MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is HomeFragment)
                    {
                        this._stationMessageTitle.Text = "Ai ajuns în zona stației " + e.StationedDevice.StationName;

                        try
                        {
                            Animation animation = AnimationUtils.LoadAnimation(_mainActivity, Resource.Animation.slide_in_up);
                            animation.AnimationEnd += (a, b) =>
                            {
                                _stationMessageContainer.Visibility = ViewStates.Visible;
                            };
                            _stationMessageContainer.StartAnimation(animation);
                        }
                        catch
                        {
                            _stationMessageContainer.Visibility = ViewStates.Visible;
                        }
                        finally
                        {
                            // Starts the timer in every case, so the banner hides after 15 s even
                            // when the slide-in animation failed.
                            _stationMessageTimer.Start();
                        }
                    }
                }
            });

            // Runs outside the UI post. DisplayStationValue posts its own UI work.
            _viewModel.CurrentStationInfo = e.StationedDevice;
            DisplayStationValue();
        }

        /// <summary>
        /// Lets other screens push a station update into the label without a realtime event.
        /// </summary>
        public void DisplayStationChange(StationedDevice stationedDevice)
        {
            _viewModel.CurrentStationInfo = stationedDevice;
            DisplayStationValue();
        }

        /// <summary>
        /// Updates the label only while home is the current fragment. No station shows a searching
        /// placeholder, and with AllowStationTime the station time is appended in parentheses.
        /// </summary>
        private void DisplayStationValue()
        {
            if (!(MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is HomeFragment))
            {
                return;
            }

            Activity?.RunOnUiThread(() =>
            {
                var station = _viewModel.CurrentStationInfo;

                _stationText.Text = station == null ? "Se caută stația..." : (!_viewModel.State.AllowStationTime ? (station.StationName ?? "") : $"{station.StationName} ({station.StationTime})");

                ShowMapIfNeeded();
            });
        }

        private void InitializeTimers()
        {
            // The station check and banner timers are recreated here. The two connection timers
            // keep an existing instance and only restart if an outage is still stamped.
            InitializeStationCheckTimer();
            InitializeConnectionDownTimer();
            InitializeServerConnectionDownTimer();
            InitializeStationMessageTimer();
        }

        /// <summary>
        /// Each timer is stopped, detached and nulled. Later callbacks find null timers, which the
        /// ?. calls in the handlers tolerate.
        /// </summary>
        private void ClearTimers()
        {
            if (_stationDetailsCheckTimer != null)
            {
                _stationDetailsCheckTimer.Stop();
                _stationDetailsCheckTimer.Elapsed -= StationDetailsCheckTimer_Elapsed;
                _stationDetailsCheckTimer = null;
            }

            if (_connectionDownTimer != null)
            {
                _connectionDownTimer.Stop();
                _connectionDownTimer.Elapsed -= ConnectionDownTimer_Elapsed;
                _connectionDownTimer = null;
            }

            if (_serverConnectionDownTimer != null)
            {
                _serverConnectionDownTimer.Stop();
                _serverConnectionDownTimer.Elapsed -= ServerConnectionDownTimer_Elapsed;
                _serverConnectionDownTimer = null;
            }

            if (_stationMessageTimer != null)
            {
                _stationMessageTimer.Stop();
                _stationMessageTimer.Elapsed -= StationMessageTimer_Elapsed;
                _stationMessageTimer = null;
            }
        }

        private void InitializeStationCheckTimer()
        {
            _stationDetailsCheckTimer = new System.Timers.Timer();
            _stationDetailsCheckTimer.Elapsed += StationDetailsCheckTimer_Elapsed;
            _stationDetailsCheckTimer.Interval = 4000;
        }

        /// <summary>
        /// Polls the stationed devices while the dialog is open. If the station was lost, it stops
        /// and closes the dialog instead.
        /// </summary>
        private void StationDetailsCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_viewModel.CurrentStationInfo == null)
            {
                _stationDetailsCheckTimer?.Stop();
                _customStationDialog.Dismiss();

                return;
            }

            Activity?.RunOnUiThread(async () =>
            {
                if (MainActivity?.BackendClient == null || MainActivity?.State?.AuthorizationDetails == null)
                {
                    return;
                }

                // The token is fetched on each tick, and the list is loaded for the station
                // current at that moment.
                var accessToken = await MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();

                var devices = await MainActivity.BackendClient.GetStationedDevicesInfoAsync(_viewModel.CurrentStationInfo.StationId, accessToken);
                _customStationDialog.UpdateText(FormatDevices(devices ?? new List<StationedDeviceInfo>()));
            });
        }

        /// <summary>
        /// The timer is created once. It restarts if the view model still holds a down timestamp,
        /// so an outage spanning a recreation keeps its dialog.
        /// </summary>
        private void InitializeConnectionDownTimer()
        {
            if (_connectionDownTimer == null)
            {
                _connectionDownTimer = new System.Timers.Timer();
                _connectionDownTimer.Elapsed += ConnectionDownTimer_Elapsed;
                _connectionDownTimer.Interval = 7500;
            }

            if (_viewModel.ConnectionDownTimestamp != null && !_connectionDownTimer.Enabled)
            {
                _connectionDownTimer.Start();
            }
        }

        /// <summary>
        /// Stops and closes the dialog once the network is back. Otherwise, after more than 7 s
        /// offline it beeps on every tick and opens the dialog once.
        /// </summary>
        private void ConnectionDownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_viewModel.ConnectionDownTimestamp == null)
                {
                    _connectionDownTimer?.Stop();
                    if (_connectionDownDialog.IsShowing)
                    {
                        _connectionDownDialog.Dismiss();
                    }

                    return;
                }

                var currentTimestamp = DateTime.UtcNow;

                if (currentTimestamp.Subtract((DateTime)_viewModel.ConnectionDownTimestamp).TotalSeconds <= 7)
                {
                    return;
                }

                _optionNotAvailablePlayer?.Start();

                if (_connectionDownDialog.IsShowing)
                {
                    return;
                }

                _connectionDownDialog.Show();

                // When a bid is pending, the dialog adds a warning that its confirmation cannot
                // arrive.
                if (_viewModel.Orders.Subscribed)
                {
                    _connectionDownDialog.UpdateAdditionalText("Aplicația nu poate accesa datele de confirmare a comenzii la care ați participat." + System.Environment.NewLine + System.Environment.NewLine + " CONTACTAȚI DISPECERATUL!");
                }
            });
        }

        /// <summary>
        /// Same reuse rule as the network timer, keyed on the server-down timestamp.
        /// </summary>
        private void InitializeServerConnectionDownTimer()
        {
            if (_serverConnectionDownTimer == null)
            {
                _serverConnectionDownTimer = new System.Timers.Timer();
                _serverConnectionDownTimer.Elapsed += ServerConnectionDownTimer_Elapsed;
                _serverConnectionDownTimer.Interval = 5000;
            }

            if (_viewModel.ServerConnectionDownTimestamp != null && !_serverConnectionDownTimer.Enabled)
            {
                _serverConnectionDownTimer.Start();
            }
        }

        /// <summary>
        /// Uses a 30 s threshold checked every 5 s, so the dialog appears on the first tick more
        /// than 30 s after the disconnect, about 30 to 35 s in.
        /// </summary>
        private void ServerConnectionDownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_viewModel.ServerConnectionDownTimestamp == null)
                {
                    _serverConnectionDownTimer?.Stop();
                    if (_serverConnectionDownDialog.IsShowing)
                    {
                        _serverConnectionDownDialog.Dismiss();
                    }

                    return;
                }

                var currentTimestamp = DateTime.UtcNow;

                if (currentTimestamp.Subtract((DateTime)_viewModel.ServerConnectionDownTimestamp).TotalSeconds <= 30)
                {
                    return;
                }

                _optionNotAvailablePlayer?.Start();

                if (_serverConnectionDownDialog.IsShowing)
                {
                    return;
                }

                _serverConnectionDownDialog.Show();
            });
        }

        /// <summary>
        /// Fires once 15 s after a station Join starts it. Its handler stops it again.
        /// </summary>
        private void InitializeStationMessageTimer()
        {
            _stationMessageTimer = new System.Timers.Timer();
            _stationMessageTimer.Elapsed += StationMessageTimer_Elapsed;
            _stationMessageTimer.Interval = 15000;
        }

        /// <summary>
        /// Hides the station banner the same way the close button does, with the instant hide as
        /// fallback.
        /// </summary>
        private void StationMessageTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    Animation animation = AnimationUtils.LoadAnimation(_mainActivity, Resource.Animation.slide_out_up);
                    animation.AnimationEnd += (a, b) =>
                    {
                        _stationMessageContainer.Visibility = ViewStates.Gone;
                    };
                    _stationMessageContainer.StartAnimation(animation);
                }
                catch
                {
                    _stationMessageContainer.Visibility = ViewStates.Gone;
                }
                finally
                {
                    _stationMessageTimer?.Stop();
                }
            });
        }

        /// <summary>
        /// Called from location broadcasts. It restyles the map and labels only when the theme
        /// state is out of step with the clock.
        /// </summary>
        private void RefreshHomeUIIfNeeded()
        {
            if (IsRefreshHomeUINeeded())
            {
                Activity?.RunOnUiThread(() =>
                {
                    SetMapStyle();
                    ChangeLabelsColor();
                });
            }
        }

        /// <summary>
        /// Only applies while home is shown and auto night mode is on. Being inside the window
        /// means night, so inside while light, or outside while dark, needs a refresh. With the
        /// 6–19 window at 20:00 and _isUIDark false, nothing changes; at 10:00 it refreshes.
        /// </summary>
        private bool IsRefreshHomeUINeeded()
        {
            if (!(MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is HomeFragment))
            {
                return false;
            }

            if (!_viewModel.State.AutoNightTime)
            {
                return false;
            }

            DateTime now = DateTime.Now;

            TimeSpan start = new TimeSpan(_viewModel.State.HourOfStartAutoNightTime, 0, 0);
            TimeSpan end = new TimeSpan(_viewModel.State.HourOfEndAutoNightTime, 0, 0);

            return now.IsTimeOfDayBetween(start, end) && !_isUIDark || !now.IsTimeOfDayBetween(start, end) && _isUIDark;
        }

        /// <summary>
        /// Only subscribes to client events; connecting is left to the client and the network label
        /// tap.
        /// </summary>
        private void StartHub()
        {
            RegisterEvents();
        }

        public void ReloadState()
        {
            if (MainActivity == null)
            {
                return;
            }

            // Points the view model at the activity's current state object. Orders and the adapter
            // keep the state they were built with.
            _viewModel.State = MainActivity.State;
        }

        public void ReloadSounds(ApplicationState state)
        {
            // Offer sounds come from resource ids in state, so a changed sound takes effect on
            // reload; the players they replace are released first.
            _bidRequestNoStationPlayer?.Release();
            _bidRequestPlayer?.Release();
            // MediaPlayer.Create returns null when a player cannot be made. PlaySound's ?. then
            // leaves that sound silent.
            _bidRequestNoStationPlayer = MediaPlayer.Create(MainActivity, state.BidRequestNoStationSoundResourceId);
            _bidRequestPlayer = MediaPlayer.Create(MainActivity, state.BidRequestStationSoundResourceId);
        }
    }
}
