/*
 * Shows one saved order, either current or previous, with its address, comments and live countdown
 * or waiting time, plus a sliding chat panel for text and push-to-talk audio messages with
 * dispatch. State that must survive recreation (order, message list, unread count, blink cycle)
 * lives in CurrentOrderDetailViewModel, while views, media players, timers and the recorder are
 * rebuilt in OnCreateView and finished by InitializeDetails. Realtime client events, connectivity
 * changes, a one-second refresh timer and a 750 ms blink timer feed the screen, and each marshals
 * UI work onto the main thread. Backend calls post messages, read receipts, arrival and window
 * closure, and a JSON orders log in shared preferences is patched in place. OnCreate must run
 * before OnCreateView, and OnCreateView before OnStart, because later steps read the view model
 * and timers the earlier ones set up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Lifecycle;
using Cheesebaron.SlidingUpPanel;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Google.Android.Material.ImageView;
using Microsoft.AppCenter.Crashes;
using Plugin.AudioRecorder;
using Pilot.Logic;
using Pilot.Logic.Models;
using Pilot.Services;
using Pilot.Services.Backend;
using Xamarin.Essentials;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Environment = System.Environment;
using Uri = Android.Net.Uri;

namespace Pilot
{
    /// <summary>
    /// Also acts as its own menu provider, so the back menu exists only while this view is resumed.
    /// The system can recreate the fragment through the parameterless constructor. In that case the
    /// order and the previous-order flag come from the retained view model instead of the
    /// constructor fields.
    /// </summary>
    public class CurrentOrderDetailFragment : AndroidX.Fragment.App.Fragment, IMenuProvider
    {
        /// <summary>
        /// Has a single slot, so sending a chat message and closing the order never run at the same
        /// time. Both SendButton_Click and GoBackAsync release it in a finally block.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// Scoped to this fragment through ViewModelProvider in OnCreate. Everything that must
        /// outlive a configuration change is kept here rather than in fields.
        /// </summary>
        private CurrentOrderDetailViewModel _viewModel;

        /// <summary>
        /// Filled in two ways. Single messages are appended with Add when they are sent or
        /// received. The whole list is rebound from _viewModel.Messages through InitOrderMessages
        /// after a refresh or a read receipt.
        /// </summary>
        private MessageListViewAdapter MessagesAdapter { get; set; }
        /// <summary>
        /// True from the PanelExpanded event until PanelCollapsed. While true, incoming messages
        /// are shown as read and receipted at once. While false, they raise the unread counter.
        /// </summary>
        private bool _panelExpanded;

        /// <summary>
        /// Cache behind OrderLocation. When GetOrderLocation returns null the cache stays null, so
        /// the next read computes it again.
        /// </summary>
        private Android.Locations.Location _orderLocation;
        /// <summary>
        /// Created in InitializeTimer. It ticks every second for current orders only, and
        /// ClearTimers stops it and drops it on detach.
        /// </summary>
        private System.Timers.Timer _refreshTimer;
        /// <summary>
        /// Created in InitializeNotificationTimer but started only when unread messages appear.
        /// EvaluateNotification stops it once the unread count is back to zero.
        /// </summary>
        private System.Timers.Timer _notificationBlinkTimer;

        /// <summary>
        /// Copied into the view model only if the view model has no order yet. A recreated
        /// fragment, whose field is null, keeps the retained order.
        /// </summary>
        private SavedOrder _savedOrder;
        /// <summary>
        /// Set by OnStop and cleared at the end of OnStart. GoBackAsync reads it to decide whether
        /// popping the back stack is allowed right now.
        /// </summary>
        private bool _fragmentPaused;
        private bool _fragmentPopPending;
        /// <summary>
        /// Like _savedOrder, it only seeds the view model. The view model flag is the one the rest
        /// of the code reads.
        /// </summary>
        private bool _isPreviousOrder;

        /// <summary>
        /// Closing is refused while any unread message is counted. The count drops to zero only
        /// when the chat panel is expanded or the blink logic resets it.
        /// </summary>
        private bool CanBeClosed
        {
            get
            {
                return this._viewModel.CurrentUnreadMessagesCount == 0;
            }
        }

        /// <summary>
        /// Taken from special "call the client" messages, from live messages or from the first one
        /// found on refresh. When set, the special action dials it directly instead of asking the
        /// backend for a proxy number.
        /// </summary>
        private string _clientPhoneNumber;

        /// <summary>
        /// Lazily built from the order's coordinates. Null when the order has no exact location,
        /// which makes IsNear false.
        /// </summary>
        private Android.Locations.Location OrderLocation
        {
            get
            {
                if (_orderLocation == null)
                {
                    _orderLocation = GetOrderLocation();
                }

                return _orderLocation;
            }
        }

        private MainActivity _mainActivity;

        /// <summary>
        /// Prefers the live Activity. When Activity is null or of another type, it falls back to
        /// the MainActivity captured in OnAttach, so callbacks arriving while detached still have
        /// an activity to use.
        /// </summary>
        private MainActivity MainActivity
        {
            get
            {
                if (Activity is MainActivity mainActivity)
                {
                    return mainActivity;
                }

                return _mainActivity;
            }
        }

        /// <summary>
        /// Reads the sliding panel directly, so it is valid only after OnCreateView has found the
        /// layout.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _slidingLayout.IsExpanded;
            }
        }

        /// <summary>
        /// Set by GoBackAsync once the close request succeeded and the pop was done or scheduled.
        /// It is not read within this class.
        /// </summary>
        public bool IsRemoved { get; set; }

        /// <summary>
        /// Android's DistanceTo works in metres, so "near" means under 100 m. For example, 80 m
        /// gives true and 150 m gives false. False whenever the last fix or the exact order
        /// location is missing.
        /// </summary>
        public bool IsNear
        {
            get
            {
                return _viewModel.State.LastLocation != null && OrderLocation != null && _viewModel.State.LastLocation.DistanceTo(OrderLocation) < 100f;
            }
        }

        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private SlidingUpPanelLayout _slidingLayout;
        private TextView _orderAddressText;
        private TextView _orderCommentsText;
        private TextView _orderDetailsPanelFullAddressText;
        private TextView _orderDetailsPanelCommentsText;
        private ImageView _orderDetailsPanelCloseImageView;
        private ImageView _orderDetailsPanelRefreshImageView;
        private ListView _messagesListView;
        private EditText _sendMessageEditText;
        private Button _navigationButton;
        private Button _closeButton;
        private Button _arrivedButton;
        private Button _requireClientContactButton;
        private Button _reinstateButton;
        private Button _createAddressRequestButton;
        private ShapeableImageView _recBtn;
        private ShapeableImageView _playBtn;
        private ShapeableImageView _cancelBtn;
        private ShapeableImageView _sendlBtn;
        private TextView _status;
        private TextView _chatMessageNotificationText;
        private LinearLayout _header;
        private LinearLayout _headerCollapsed;

        /// <summary>
        /// Created in OnCreateView and released in ReleaseMediaPlayers. Every use goes through
        /// ?.Start(), so a released player is silently skipped.
        /// </summary>
        private MediaPlayer _errorBuzzPlayer;
        private MediaPlayer _chatMessagePlayer;
        private MediaPlayer _chatReminderPlayer;
        private MediaPlayer _chatInScreenPlayer;
        private MediaPlayer _rideCancelPlayer;

        /// <summary>
        /// True after a recording finished with a non-blank file path. It makes the next send
        /// attach audio, and Player_FinishedPlaying reads it to choose its status text.
        /// </summary>
        private bool _hasRecordingReady;
        /// <summary>
        /// Sampled once per OnCreateView. It decides whether the record button gets the
        /// push-to-talk touch handler or the click handler that only explains the permission.
        /// </summary>
        private bool _isRecordingAllowed;

        /// <summary>
        /// Created with both automatic stops turned off. A recording ends only when StopRecording
        /// is called on finger lift.
        /// </summary>
        private AudioRecorderService _recorder;
        private AudioPlayer _player;

        /// <summary>
        /// Used when the system restores the fragment. All order data then comes from the view
        /// model.
        /// </summary>
        public CurrentOrderDetailFragment()
        {
        }

        /// <summary>
        /// Used when opening an order. isPreviousOrder marks a finished order, which skips the
        /// refresh timer and uses the message-peek rules.
        /// </summary>
        public CurrentOrderDetailFragment(SavedOrder order, bool isPreviousOrder = false)
        {
            _savedOrder = order;
            this._isPreviousOrder = isPreviousOrder;
        }

        /// <summary>
        /// Errors here are reported to crash tracking and swallowed. A failure can therefore leave
        /// the view model half filled, and OnCreateView still runs.
        /// </summary>
        public override void OnCreate(Bundle savedState)
        {
            try
            {
                base.OnCreate(savedState);

                // Returns the same view model instance across configuration changes for this
                // fragment, so the checks below only fill gaps.
                _viewModel = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(CurrentOrderDetailViewModel))) as CurrentOrderDetailViewModel;

                if (this._viewModel.CurrentSavedOrder == null && this._savedOrder != null)
                {
                    this._viewModel.CurrentSavedOrder = this._savedOrder;
                }

                // The flag can only move from false to true here. A retained previous-order view
                // model is never downgraded.
                if (!this._viewModel.IsPreviousOrder && this._isPreviousOrder)
                {
                    this._viewModel.IsPreviousOrder = true;
                }

                // The matching unsubscribe is in UnregisterEvents, which runs on detach and on
                // cleanup.
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

                if (_viewModel.ActionBarHidden)
                {
                    this.MainActivity.SupportActionBar.Hide();
                }

                // Store for audio files keyed by message identifier. SendButton_Click and
                // PlaySpecifiedRecording use it to write and read local recordings.
                if (_viewModel.MessagesStore == null)
                {
                    _viewModel.MessagesStore = new DispatchMessagesStore();
                }

                if (_viewModel.Messages == null)
                {
                    _viewModel.Messages = new List<ChatMessage>();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Keeps a reference to MainActivity for the fallback in the MainActivity property.
        /// </summary>
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            if (context is MainActivity mainActivity)
            {
                _mainActivity = mainActivity;
            }
        }

        /// <summary>
        /// From here until OnStart, fragment transactions are avoided, so GoBackAsync defers its
        /// pop instead.
        /// </summary>
        public override void OnStop()
        {
            this._fragmentPaused = true;
            base.OnStop();
        }

        /// <summary>
        /// async void lifecycle override. It reads _chatMessageNotificationText and
        /// _notificationBlinkTimer, so it relies on OnCreateView and InitializeDetails having
        /// already run.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            // The Count check means messages are fetched only the first time a previous order's
            // screen starts. A retained list skips the call.
            if (_viewModel.IsPreviousOrder && _viewModel.Messages.Count == 0)
            {
                // read messages only for previous orders not for orders in progress
                await RefreshMessagesAsync();
            }

            // Invisible, not Gone, is the value PanelExpanded sets. This branch brings the notice
            // and blinking back when messages were counted while the panel was closed.
            if (_chatMessageNotificationText.Visibility == ViewStates.Invisible && _viewModel.CurrentUnreadMessagesCount > 0 && !_panelExpanded)
            {
                // we need to show notification in case messages arrived
                if (_notificationBlinkTimer.Enabled == false)
                {
                    _notificationBlinkTimer.Start();
                }

                _chatMessageNotificationText.Text = $"Aveți {this._viewModel.CurrentUnreadMessagesCount} mesaje noi";
                _chatMessageNotificationText.Visibility = ViewStates.Visible;
            }

            // Cleared before the pending pop below, because the fragment is active again and
            // transactions are allowed.
            _fragmentPaused = false;

            // Completes a close that GoBackAsync had to postpone while the fragment was stopped.
            if (_fragmentPopPending)
            {
                var manager = this.MainActivity.SupportFragmentManager;

                manager.PopBackStack();
            }
        }

        /// <summary>
        /// After this the fragment gets no realtime or connectivity events, both timers are gone,
        /// and sound playback stops working.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();

            UnregisterEvents();
            ClearTimers();

            // android media player instances
            this.ReleaseMediaPlayers();
        }

        /// <summary>
        /// Each field is set to null after Release, so later ?.Start() calls do nothing instead of
        /// touching a released player.
        /// </summary>
        private void ReleaseMediaPlayers()
        {
            // release media player instances
            _errorBuzzPlayer?.Release();
            _errorBuzzPlayer = null;
            _chatMessagePlayer?.Release();
            _chatMessagePlayer = null;
            _chatReminderPlayer?.Release();
            _chatReminderPlayer = null;
            _chatInScreenPlayer?.Release();
            _chatInScreenPlayer = null;
            _rideCancelPlayer?.Release();
            _rideCancelPlayer = null;
        }

        /// <summary>
        /// Order matters: views are found first, then players, the permission check, the adapter,
        /// and State and Client from the activity. RegisterForEvents needs Client.
        /// InitializeDetails needs the views, the timers it creates and CurrentSavedOrder. Any
        /// exception is reported and replaced by a generic one, so the original type is not seen by
        /// the caller.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {

                // Tied to the view lifecycle at Resumed, so the menu is removed automatically when
                // the view is destroyed.
                Activity.AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

                var view = inflater.Inflate(Resource.Layout.CurrentOrderDetailLayout, container, false);

                // The toolbar belongs to the activity layout, not this fragment's view. Its title,
                // subtitle and color are still rewritten here by Evaluate and ConfirmationData.
                _toolbar = this.MainActivity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);

                if (view == null)
                {
                    throw new System.Exception("Could not inflate view");
                }

                _slidingLayout = view.FindViewById<SlidingUpPanelLayout>(Resource.Id.sliding_layout);

                _orderAddressText = view.FindViewById<TextView>(Resource.Id.order_address_text);
                _orderCommentsText = view.FindViewById<TextView>(Resource.Id.order_comments_text);

                _navigationButton = view.FindViewById<Button>(Resource.Id.order_navigate_button);
                _arrivedButton = view.FindViewById<Button>(Resource.Id.order_arrived_button);
                _closeButton = view.FindViewById<Button>(Resource.Id.order_close_button);
                _reinstateButton = view.FindViewById<Button>(Resource.Id.order_reinstate_button);
                _requireClientContactButton = view.FindViewById<Button>(Resource.Id.order_require_client_contact_button);
                _createAddressRequestButton = view.FindViewById<Button>(Resource.Id.order_create_address_request_button);

                _orderDetailsPanelFullAddressText = view.FindViewById<TextView>(Resource.Id.layout_order_details_panel_address);
                _orderDetailsPanelCommentsText = view.FindViewById<TextView>(Resource.Id.layout_order_details_panel_comments);
                _orderDetailsPanelCloseImageView = view.FindViewById<ImageView>(Resource.Id.panel_order_close_icon);
                _orderDetailsPanelRefreshImageView = view.FindViewById<ImageView>(Resource.Id.messages_refresh);

                _sendMessageEditText = view.FindViewById<EditText>(Resource.Id.chat_message_text);
                _chatMessageNotificationText = view.FindViewById<TextView>(Resource.Id.chat_message_notification_text);
                _header = view.FindViewById<LinearLayout>(Resource.Id.details_panel_header_normal);
                _headerCollapsed = view.FindViewById<LinearLayout>(Resource.Id.details_panel_header_collapsed);

                _recBtn = view.FindViewById<ShapeableImageView>(Resource.Id.imageView3);
                _playBtn = view.FindViewById<ShapeableImageView>(Resource.Id.imageView2);
                _cancelBtn = view.FindViewById<ShapeableImageView>(Resource.Id.imageView1);
                _sendlBtn = view.FindViewById<ShapeableImageView>(Resource.Id.imageView4);
                _status = view.FindViewById<TextView>(Resource.Id.status);

                this._playBtn.Click += this.PlayButton_Click;
                this._cancelBtn.Click += this.CancelBtn_Click;
                this._sendlBtn.Click += this.SendButton_Click;

                // The new-message and reminder sounds are chosen by resource ids held in the
                // activity state. The other three are fixed raw resources.
                this._errorBuzzPlayer = MediaPlayer.Create(this.MainActivity, Resource.Raw.error_buzz);
                this._chatMessagePlayer = MediaPlayer.Create(this.MainActivity, this.MainActivity.State.NewMessageSoundResourceId);
                this._chatReminderPlayer = MediaPlayer.Create(this.MainActivity, this.MainActivity.State.ReminderSoundResourceId);
                this._chatInScreenPlayer = MediaPlayer.Create(this.MainActivity, Resource.Raw.chat_in_screen);
                this._rideCancelPlayer = MediaPlayer.Create(this.MainActivity, Resource.Raw.cancel_ride);

                // The check is made against the current grant only. A permission granted later
                // takes effect the next time the view is created.
                this._isRecordingAllowed = ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.RecordAudio) == Permission.Granted;

                // recording permission available
                if (this._isRecordingAllowed)
                {
                    this._recBtn.Touch += this.RecBtn_Touch;
                }
                else
                {
                    this._recBtn.Click += this.RecBtn_Click;
                    this._recBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);
                }

                // Starts empty. Messages arrive through RefreshMessagesAsync, ReceivedMessage,
                // sends and the client contact request.
                MessagesAdapter = new MessageListViewAdapter(this.MainActivity, new List<ChatMessage>());
                this.MessagesAdapter.OnPlayButtonClick += this.Messages_OnPlayButtonClick;
                this.MessagesAdapter.OnSpecialActionClick += this.Messages_OnPerformSpecialActionClick;
                _messagesListView = view.FindViewById<ListView>(Resource.Id.order_messages);
                if (_messagesListView != null)
                {
                    _messagesListView.Adapter = MessagesAdapter;
                }

                // Filled from the activity only when the view model has nothing, so retained
                // values are kept across recreation.
                if (_viewModel.State == null)
                {
                    _viewModel.State = this.MainActivity.State;
                }

                if (_viewModel.Client == null)
                {
                    _viewModel.Client = this.MainActivity.RealtimeClient;
                }

                // Must follow the Client assignment above, because the handlers attach to that
                // client.
                RegisterForEvents();

                // A new recorder is made for each view, so a recording from a previous view is not
                // reachable.
                this._recorder = new AudioRecorderService
                {
                    StopRecordingOnSilence = false,
                    StopRecordingAfterTimeout = false,
                };

                // FinishedPlaying re-enables the play button and sets the status, for both the
                // local recording and downloaded message audio.
                this._player = new AudioPlayer();
                this._player.FinishedPlaying += this.Player_FinishedPlaying;

                // Runs last, because it reads the order, the views and MainActivity state set up
                // above.
                InitializeDetails();

                return view;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                throw new System.Exception("CODF - OnCreateView");
            }
        }

        /// <summary>
        /// Called by GoBackAsync before the pop. Handlers that read CurrentSavedOrder afterwards,
        /// such as the connectivity handler, see null.
        /// </summary>
        public void PerformCleanup()
        {
            UnregisterEvents();

            _viewModel.CurrentSavedOrder = null;
        }

        /// <summary>
        /// Clears first so only the back item remains, whatever other menu providers added.
        /// </summary>
        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menu?.Clear();

            menuInflater.Inflate(Resource.Menu.back_menu, menu);
        }

        /// <summary>
        /// Returns false when detached, so the back item is reported as not handled.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            // Returning true right away marks the item handled, even though the close may still be
            // refused inside GoBackAsync.
            if (item.ItemId == Resource.Id.back_menu_back)
            {
                // run on ui thread cause menu actions are not actually on UI thread
                MainThread.BeginInvokeOnMainThread(async () => await GoBackAsync());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removing a delegate that is not subscribed is a no-op in C#. Calling ClearEvents first
        /// keeps repeated OnCreateView runs from stacking duplicate handlers.
        /// </summary>
        private void RegisterForEvents()
        {
            ClearEvents();

            _viewModel.Client.OnConfirmationData += ConfirmationData;
            _viewModel.Client.OnReceivedMessage += ReceivedMessage;
            _viewModel.Client.OnReceivedReceipts += ReceivedReceipts;
        }

        /// <summary>
        /// Unlike ClearEvents, this also drops the connectivity subscription made in OnCreate.
        /// </summary>
        private void UnregisterEvents()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            ClearEvents();
        }

        /// <summary>
        /// Skipped when Client was never assigned, for example when OnCreateView failed before that
        /// step.
        /// </summary>
        private void ClearEvents()
        {
            if (_viewModel.Client != null)
            {
                _viewModel.Client.OnConfirmationData -= ConfirmationData;
                _viewModel.Client.OnReceivedMessage -= ReceivedMessage;
                _viewModel.Client.OnReceivedReceipts -= ReceivedReceipts;
            }
        }

        /// <summary>
        /// There are two gates. Unread messages must be zero, and arrival must be notified;
        /// cancellation also sets NotifiedArrival. Only then, under the semaphore, the close is
        /// posted to the backend, occupancy or notification flags are updated for current orders,
        /// events are dropped, and the fragment is popped or the pop is deferred. Exceptions are
        /// reported and the fragment stays on screen.
        /// </summary>
        private async Task GoBackAsync()
        {
            if (this.CanBeClosed == false)
            {
                Toast.MakeText(this.MainActivity, "Întâi verificați mesajele necitite", ToastLength.Long)?.Show();
                return;
            }

            // NotifiedArrival is set either by NotifyArrivalAsync or when the ride is canceled in
            // ConfirmationData.
            if (this._viewModel.CurrentSavedOrder.NotifiedArrival == true)
            {
                // The semaphore is released in the finally, so a failed backend call does not
                // block later sends and closes.
                await _semaphoreSlim.WaitAsync();
                // The check inside makes a second close a no-op. That happens if the fragment was
                // already popped or the back stack holds only one entry.
                try
                {
                    // check if its still on stack
                    if (this.MainActivity.SupportFragmentManager.BackStackEntryCount > 1 && this.MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is CurrentOrderDetailFragment)
                    {
                        // Stopped before the awaits, so Evaluate does not repaint while the
                        // fragment is being torn down.
                        _refreshTimer.Stop();

                        // The close is posted before any local state changes. If it throws, the
                        // flags and the back stack stay as they were.
                        var accessToken = await this._viewModel.State.AuthorizationDetails.GetAccessTokenAsync();
                        await this.MainActivity.BackendClient.PostRideWindowCloseAsync(accessToken, this._viewModel.CurrentSavedOrder.Code);

                        // Previous orders change no dispatch state when closed. Only a current
                        // order updates occupancy or notification permission.
                        if (this.MainActivity != null && this._viewModel.IsPreviousOrder == false)
                        {
                            if (this._viewModel.CurrentSavedOrder.IsCanceled == false)
                            {
                                // if current ride is not canceled allow new coming notifications
                                this._viewModel.State.IsOccupied = true;
                            }
                            else
                            {
                                // permit one more comming notification
                                this._viewModel.State.AllowNotifications = true;
                                // Tells the realtime client that this registration may receive
                                // notifications again.
                                await this._viewModel.Client.UpdateListeningStatusAsync(this.MainActivity.RegistrationCode, this._viewModel.State.AllowNotifications);
                            }
                        }

                        // Runs before the pop, so no realtime handler fires against a fragment
                        // that is leaving.
                        this.PerformCleanup();

                        // IllegalStateException fix if activity is not active
                        if (_fragmentPaused)
                        {
                            // OnStart performs the pop when the fragment is started again.
                            _fragmentPopPending = true;
                        }
                        else
                        {
                            var manager = this.MainActivity.SupportFragmentManager;
                            // Executes the pop synchronously, so the fragment is already off the
                            // stack when IsRemoved is set.
                            manager.PopBackStackImmediate();

                            _fragmentPopPending = false;
                        }

                        this.IsRemoved = true;
                    }
                }
                catch (Exception ex)
                {
                    // Reported only. The semaphore is still released in finally, and the user can
                    // try closing again.
                    Crashes.TrackError(ex);
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            }
            else
            {
                // Arrival was not notified yet, so the close is refused with an error sound and a
                // toast.
                this._errorBuzzPlayer?.Start();
                Toast.MakeText(this.MainActivity, "Întâi notificați clientul că ați ajuns la comandă", ToastLength.Long)?.Show();
            }
        }

        /// <summary>
        /// Back first collapses an expanded chat panel. A second back then tries to close the order
        /// through GoBackAsync.
        /// </summary>
        public async Task BackPressedBehaviourAsync()
        {
            if (_slidingLayout.IsExpanded)
            {
                _slidingLayout.CollapsePane();
            }
            else
            {
                await this.GoBackAsync();
            }
        }

        /// <summary>
        /// async void event handler. Going offline disables the contact request and disconnects the
        /// realtime client. Coming online reconnects, then resyncs messages unless the order code
        /// is gone, as happens after PerformCleanup.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access counts as connected; see GetConnectionStatus.
            if (GetConnectionStatus(e.NetworkAccess) == false)
            {
                // call gets disallowed when internet connection is unavailable
                _requireClientContactButton.Enabled = false;
                await _viewModel.Client.DisconnectAsync();
            }
            else
            {
                // call gets allowed when internet connection is available
                _requireClientContactButton.Enabled = true;
                await _viewModel.Client.ConnectAsync();

                if (string.IsNullOrWhiteSpace(_viewModel.CurrentSavedOrder?.Code))
                {
                    return;
                }

                // Resyncs the whole message list, because messages may have been missed while the
                // realtime client was disconnected.
                await RefreshMessagesAsync();
            }
        }

        /// <summary>
        /// Runs on the realtime client's thread. The filters here run off the UI thread, and all
        /// list and view changes are sent to the main thread.
        /// </summary>
        private void ReceivedMessage(object sender, MessageRequestModel e)
        {
            // Accepts only messages whose context is a ride whose identifier equals this order's
            // code.
            if (this._viewModel.CurrentSavedOrder.Code != e.Context?.ContextIdentifier || e.Context?.ContextType != "ride")
            {
                return;
            }

            // Drops identifiers already in MessagesSet and the system notices filtered by
            // IsProcessable.
            if (IsProcessable(e) == false)
            {
                return;
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // umbper mesajele necitite doar daca mesajul vine din afara screenului
                if (_panelExpanded == false)
                {
                    // Counted only while the panel is collapsed, because an open panel means the
                    // driver sees the message now.
                    _viewModel.CurrentUnreadMessagesCount++;

                    // flashing incarca si notificarea daca ai primit notificare in timp ce lucrai la o comanda
                    if (_notificationBlinkTimer.Enabled == false)
                    {
                        _notificationBlinkTimer.Start();
                    }

                    // Plays the new-message sound only when the message arrives unseen. The
                    // in-screen sound below plays for every accepted message.
                    _chatMessagePlayer?.Start();

                    _chatMessageNotificationText.Text = $"Aveți {this._viewModel.CurrentUnreadMessagesCount} mesaje noi";
                    _chatMessageNotificationText.Visibility = ViewStates.Visible;
                }

                // recognize phone number coming from special incoming messages
                var isSpecial = e.TextContent.StartsWith("Apelați clientul telefonic");
                // The prefix match decides Special. The number is taken only when a colon is
                // present, by removing the prefix followed by a colon and a space, then trimming.
                if (isSpecial && e.TextContent.Contains(":"))
                {
                    _clientPhoneNumber = e.TextContent.Replace($"Apelați clientul telefonic: ", string.Empty).Trim();
                }

                // Read mirrors whether the panel is open. ReadTimeStamp is set to the arrival time
                // either way.
                var message = new ChatMessage
                {
                    Identifier = e.MessageUniqueIdentifier,
                    Special = isSpecial,
                    TimeStamp = e.Timestamp,
                    Author = e.SenderName,
                    Content = e.TextContent,
                    Read = this._panelExpanded,
                    ReadTimeStamp = DateTime.Now,
                    HasAudio = e.HasAudio,
                };

                // Added to both the retained list and the adapter so they stay in step without a
                // rebind. The identifier then goes into MessagesSet so a repeat delivery is
                // rejected.
                this._viewModel.Messages.Add(message);
                MessagesAdapter.Add(message);

                this._viewModel.MessagesSet.Add(e.MessageUniqueIdentifier);

                // With the panel open, the read receipt is posted immediately for this one
                // message.
                if (this._panelExpanded == true)
                {
                    var accessToken = await this.MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                    await this.MainActivity.BackendClient.PostReadReceiptsAsync(accessToken, new List<string>{ e.MessageUniqueIdentifier });
                }


                // Plays for every accepted message, after any receipt post has completed.
                this._chatInScreenPlayer?.Start();
            });
        }

        /// <summary>
        /// Any message in the retained list whose identifier appears in the receipt is marked read.
        /// The adapter is then rebound from that list so the read markers update.
        /// </summary>
        private void ReceivedReceipts(object sender, DispatchMessageReadReceipt e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A receipt with no identifier list changes nothing.
                if (e.MessageUniqueIdentifiers == null)
                {
                    return;
                }

                // The Where already limits the loop to matching identifiers, so the inner check is
                // always true for items reached here.
                foreach (var message in this._viewModel.Messages.Where(m => e.MessageUniqueIdentifiers.Contains(m.Identifier)))
                {
                    if (e.MessageUniqueIdentifiers.Contains(message.Identifier))
                    {
                        message.Read = true;
                    }
                }

                MessagesAdapter.InitOrderMessages(this._viewModel.Messages);
            });
        }

        /// <summary>
        /// async void click handler, serialized with GoBackAsync through the semaphore. Nothing is
        /// sent for empty input, invalid authorization or a deactivated account. If the backend
        /// returns no identifier, the message is not added locally and the typed text and recording
        /// stay for another try.
        /// </summary>
        private async void SendButton_Click(object sender, EventArgs e)
        {
            // Declared outside the try so the finally block can dispose it after the post, whether
            // or not the post succeeded.
            StreamContent fileStreamContent = null;

            try
            {
                await _semaphoreSlim.WaitAsync();

                // empty content case
                if (string.IsNullOrWhiteSpace(this._sendMessageEditText.Text) && this._hasRecordingReady == false)
                {
                    return;
                }

                // Example: text "  " with a recording ready gives the audio label as content,
                // while "hi" with a recording keeps "hi".
                var content = string.IsNullOrWhiteSpace(this._sendMessageEditText.Text) ? "Înregistrare audio" : this._sendMessageEditText.Text;
                var state = this.MainActivity.State;

                // Checked after the empty-content test and before any token or file access.
                if (!state.AuthorizationDetails.IsValid || state.IsDeactivated == true)
                {
                    return;
                }

                var accessToken = await state.AuthorizationDetails.GetAccessTokenAsync();
                byte[] recordedAudioData = null;

                if (this._hasRecordingReady == true)
                {
                    // multipart file post
                    fileStreamContent = new StreamContent(this._recorder.GetAudioFileStream());
                    // The audio goes up as a stream with a wave content type. A text-only send
                    // passes a null stream to the same backend call.
                    fileStreamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("audio/wave");

                    // Read as bytes apart from the upload stream, so a local copy can be saved
                    // under the identifier the server returns.
                    recordedAudioData = await System.IO.File.ReadAllBytesAsync(this._recorder.GetAudioFilePath());
                }

                // The returned identifier becomes the local message identifier, so later receipts
                // and audio lookups match the server record.
                var rideMessageIdentifier = await this.MainActivity.BackendClient.PostRideMessagesAsync(accessToken, this._viewModel.CurrentSavedOrder.Code, content, fileStreamContent);

                // Null or empty means the server did not accept the message. Returning here leaves
                // the text box and recording untouched.
                if (string.IsNullOrEmpty(rideMessageIdentifier))
                {
                    return;
                }

                var chatMessage = new ChatMessage
                {
                    Identifier = rideMessageIdentifier, 
                    Author = state.CabIdentifier, 
                    Content = content, 
                    Outgoing = true, 
                    Read = false, 
                    TimeStamp = DateTime.Now, 
                    HasAudio = this._hasRecordingReady,
                };

                // Saved under the server identifier. PlaySpecifiedRecording then finds the file
                // locally and skips the download.
                if (this._hasRecordingReady == true)
                {
                    await this._viewModel.MessagesStore.StoreAudioFileAsync(recordedAudioData, rideMessageIdentifier);
                }

                // Added to the list, the adapter and MessagesSet together, matching how received
                // messages are tracked.
                this._viewModel.Messages.Add(chatMessage);
                MessagesAdapter.Add(chatMessage);
                this._viewModel.MessagesSet.Add(rideMessageIdentifier);

                // Input is cleared only after a successful send. ResetRecordingState hides the
                // play and cancel controls and shows the record button again.
                this._sendMessageEditText.Text = string.Empty;
                this.ResetRecordingState();
            }
            finally
            {
                // Released before disposing the stream, so a slow dispose does not hold back the
                // next send or close.
                _semaphoreSlim.Release();

                fileStreamContent?.Dispose();
            }
        }

        /// <summary>
        /// Asks dispatch to reinstate the order. The button is disabled
        /// afterwards, so the request goes out once per view.
        /// </summary>
        private async Task SendReinstateMessageAsync()
        {
            // There is no activation check here, unlike the other backend requests in this class.
            var state = this.MainActivity.State;

            var accessToken = await state.AuthorizationDetails.GetAccessTokenAsync();
            await this.MainActivity.BackendClient.PostAskReinstateAsync(accessToken, this._viewModel.CurrentSavedOrder.Code);

            // The button is disabled only after the post returns.
            _reinstateButton.Enabled = false;
            _reinstateButton.Text = $"Cererea de revenire a fost transmisă!";

            return;
        }

        /// <summary>
        /// Fetches the server message list and replaces the retained list with it. When the panel
        /// is collapsed and this is the last fragment, it sets the unread count and notice. It then
        /// posts read receipts for incoming messages and rebinds the adapter. Previous orders are
        /// fetched only when the state allows peeking, and inactive or deactivated accounts skip
        /// the fetch entirely.
        /// </summary>
        private async Task RefreshMessagesAsync()
        {
            // Previous orders show their chat only when the activity state allows peeking.
            // Otherwise the list stays as it is.
            if (this._viewModel.IsPreviousOrder && this.MainActivity.State.AllowPeekPreviousOrderMessages == false)
            {
                return;
            }

            if (this._viewModel.Messages == null)
            {
                this._viewModel.Messages = new List<ChatMessage>();
            }

            // The list is made non-null first, so callers can rely on it even when this early
            // return is taken.
            if (this.MainActivity.State.IsActivated == false ||
                this.MainActivity.State.IsDeactivated == true)
            {
                return;
            }

            var state = this.MainActivity.State;

            var accessToken = await state.AuthorizationDetails.GetAccessTokenAsync();
            // Fetched on the calling thread. All list and view work below is sent to the main
            // thread.
            var dispatchMessagesToSync = await this.MainActivity.BackendClient.GetRideMessagesAsync(accessToken, this._viewModel.CurrentSavedOrder.Code);


            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The unread count is updated only when the last fragment in the manager is a
                // detail fragment, so a screen opened on top does not get unread sounds.
                var fragment = this.MainActivity.SupportFragmentManager.Fragments.Last();
                if (this._panelExpanded == false && fragment is CurrentOrderDetailFragment && dispatchMessagesToSync != null)
                {
                    // With a cached list, unread is the count difference. Example: 7 on the server
                    // and 5 cached gives 2. With no cache, it counts incoming dispatcher or client
                    // messages without a first read. The result is narrowed to short, and never
                    // below zero: the local call request notice is not on the server.
                    this._viewModel.CurrentUnreadMessagesCount = (short)Math.Max(0, this._viewModel.Messages?.Count > 0 ? dispatchMessagesToSync.Count() - this._viewModel.Messages.Count() : dispatchMessagesToSync.Where(m => (m.InitiatorType == CorrespondentType.Dispatch || m.InitiatorType == CorrespondentType.Client) && m.FirstRead.HasValue == false).Count());

                    // A zero count leaves the notice and blinking untouched. The counter itself is
                    // still set to zero.
                    if (this._viewModel.CurrentUnreadMessagesCount > 0)
                    {
                        _chatMessagePlayer?.Start();
                        if (this._notificationBlinkTimer.Enabled == false)
                        {
                            this._notificationBlinkTimer.Start();
                        }

                        this._chatMessageNotificationText.Text = $"Aveți {this._viewModel.CurrentUnreadMessagesCount} mesaje noi";
                        this._chatMessageNotificationText.Visibility = ViewStates.Visible;
                    }
                }

                // A failed fetch keeps the old list and leaves the adapter as it is.
                if (dispatchMessagesToSync == null)
                {
                    return;
                }

                // The list is rebuilt from the server. Local-only entries, such as the contact
                // request notice, drop off the list, while their identifiers remain in
                // MessagesSet.
                this._viewModel.Messages.Clear();

                foreach (var message in dispatchMessagesToSync)
                {
                    var hasClientPhoneTag = message.TextContent.StartsWith("Apelați clientul telefonic") == true;
                    // Only the first number found is kept, because the number must still be blank.
                    // The text removed here includes a newline after the colon and space, unlike
                    // in ReceivedMessage.
                    if (hasClientPhoneTag == true && string.IsNullOrWhiteSpace(_clientPhoneNumber) && message.TextContent.Contains(":"))
                    {
                        _clientPhoneNumber = message.TextContent.Replace($"Apelați clientul telefonic: {System.Environment.NewLine}", string.Empty).Trim();
                    }

                    // Driver messages become outgoing and are authored by this cab. Client
                    // messages carry the initiator name, and every other initiator is shown as the
                    // dispatch author. Read is true only for driver messages the other side has
                    // read, so every incoming message starts unread here.
                    this._viewModel.Messages.Add(new ChatMessage
                    {
                        Identifier = message.Id,
                        Special = hasClientPhoneTag,
                        Outgoing = message.InitiatorType == CorrespondentType.Driver,
                        Author = message.InitiatorType == CorrespondentType.Driver ? state.CabIdentifier : message.InitiatorType == CorrespondentType.Client ? message.Initiator : "Dispecerat",
                        Content = message.TextContent,
                        TimeStamp = message.Inserted,
                        Read = message.InitiatorType == CorrespondentType.Driver && message.FirstRead.HasValue,
                        ReadTimeStamp = message.FirstRead ?? DateTime.MinValue,
                        HasAudio = message.HasAudio,
                    });

                    // Recording server identifiers keeps realtime repeats of these messages out of
                    // the list.
                    this._viewModel.MessagesSet.Add(message.Id);
                }

                // A deferred query. It is evaluated for Any, Select and ToList, and each run sees
                // the list as it is at that time.
                var unread = this._viewModel.Messages.Where(m => !m.Outgoing && !m.Read);
                if (unread.Any() == true)
                {
                    // Receipts go out for all incoming messages on every refresh, even while the
                    // panel is collapsed. The unread count shown above was computed before this
                    // step.
                    await this.MainActivity.BackendClient.PostReadReceiptsAsync(accessToken, unread.Select(u => u.Identifier).ToList());
                    unread.ToList().ForEach(u => u.Read = true);
                }

                // Rebinds the adapter from the retained list, replacing anything that was appended
                // earlier.
                MessagesAdapter.InitOrderMessages(this._viewModel.Messages);
            });
        }

        /// <summary>
        /// Rejects duplicates and system notices from the "Evnolio" sender that begin "Interlocutorul
        /// s-a". Every other message is processed.
        /// </summary>
        private bool IsProcessable(MessageRequestModel message)
        {
            // this message with this unique id was already processed
            if (this._viewModel.MessagesSet.Contains(message.MessageUniqueIdentifier))
            {
                return false;
            }

            // prevent showing internal "new handler status" and "client room switch events"
            if (message.SenderName != "Evnolio")
            {
                return true;
            }

            // Checks Content, while the display code uses TextContent.
            if (message.Content.StartsWith("Interlocutorul s-a"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// async void touch handler for push-to-talk. Down and Move both call RecordAudioAsync,
        /// which starts a recording only when none is running, so repeated Move events are
        /// harmless. Up thickens nothing, hides the record button and stops the recorder, which
        /// lets RecordAudioAsync finish and show the playback controls.
        /// </summary>
        private async void RecBtn_Touch(object sender, View.TouchEventArgs e)
        {
            this._status.Visibility = ViewStates.Visible;
            // Masking removes the pointer-index bits, so the action compares cleanly with Down,
            // Move and Up even on multi-touch events.
            switch (e.Event.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    this._status.Text = "Se înregistrează mesajul...";
                    // A 26 stroke marks recording in progress. Lift restores 10.
                    this._recBtn.StrokeWidth = 26f;
                    await this.RecordAudioAsync();
                    break;
                case MotionEventActions.Up:
                    this._recBtn.StrokeWidth = 10f;
                    this._recBtn.Visibility = ViewStates.Gone;
                    // The record button stays hidden until ResetRecordingState runs after a send
                    // or cancel.
                    await this._recorder.StopRecording(true);
                    break;
            }
        }

        /// <summary>
        /// Attached only when microphone permission was missing when the view was created. It
        /// explains the missing permission and offers nothing else.
        /// </summary>
        private void RecBtn_Click(object sender, EventArgs e)
        {
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle("Permisiuni")
                ?.SetMessage("Puteți folosi funcționalitatea doar dacă acordați permisiunile necesare")
                ?.SetNegativeButton("RENUNȚĂ", delegate { });
            builder.Show();
        }

        /// <summary>
        /// Discards the pending recording from the UI's point of view. The recorder's file is left
        /// as it is.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.ResetRecordingState();
        }

        private void PlayButton_Click(object sender, EventArgs e)
        {
            this.PlayRecordedAudio();
        }

        private void Messages_OnPlayButtonClick(object sender, string messageId)
        {
            this.PlaySpecifiedRecording(messageId);
        }

        /// <summary>
        /// Runs after any playback ends, and also from the catch in PlaySpecifiedRecording. The
        /// cancel button comes back only when a local recording is still waiting to be sent.
        /// </summary>
        private void Player_FinishedPlaying(object sender, EventArgs e)
        {
            this._playBtn.Enabled = true;
            this._playBtn.SetBackgroundResource(Android.Resource.Color.Transparent);

            // With no pending recording, the status line is cleared and hidden, because it only
            // described playback.
            if (this._hasRecordingReady == true)
            {
                this._cancelBtn.Enabled = true;
                this._cancelBtn.SetBackgroundResource(Android.Resource.Color.Transparent);
                this._status.Text = "Înregistrare pregătită";
            }
            else
            {
                this._status.Text = string.Empty;
                this._status.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// async void. Any failure, including a download error, ends as a finished playback, which
        /// enables the play button again and resets the status text.
        /// </summary>
        private async void PlaySpecifiedRecording(string messageId)
        {
            try
            {
                // Asks the store for the file path before checking whether the file exists. The
                // same path is played after a download.
                var recordedFile = this._viewModel.MessagesStore.GetAudioFilePathForMessage(messageId);
                
                this._playBtn.Enabled = false;
                this._playBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);
                this._status.Visibility = ViewStates.Visible;

                // A missing file, such as audio sent from another device, is downloaded and stored
                // under the message identifier so the next play is local.
                if (System.IO.File.Exists(recordedFile) == false)
                {
                    // audio message was not found in local storage, try to download it
                    this._status.Text = "Se descarcă mesajul...";

                    var accessToken = await this.MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                    var freshAudioData = await this.MainActivity.BackendClient.GetRideMessageAudioAsync(accessToken, this._viewModel.CurrentSavedOrder.Code, messageId);
                    
                    await this._viewModel.MessagesStore.StoreAudioFileAsync(freshAudioData, messageId);
                }
                
                // Playing starts before the status text changes. FinishedPlaying later resets the
                // controls.
                this._player.Play(recordedFile);
                this._status.Text = "Se redă mesajul...";
            }
            catch
            {
                Player_FinishedPlaying(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts a recording only when none is running. StartRecording yields an inner task that
        /// is awaited here, so the ready flag and controls update only when that task completes.
        /// The inner task gives a string, and a non-blank value means a recording is ready. Errors
        /// are reported and leave the state unchanged.
        /// </summary>
        private async Task RecordAudioAsync()
        {
            try
            {
                if (this._recorder.IsRecording == false)
                {
                    // Set again before every start, so the recorder keeps running until
                    // StopRecording even if its settings were changed elsewhere.
                    _recorder.StopRecordingOnSilence = false;
                    _recorder.StopRecordingAfterTimeout = false;

                    var recordingTask = await this._recorder.StartRecording();
                    this._hasRecordingReady = string.IsNullOrWhiteSpace(await recordingTask) == false;

                    // Play appears only with a usable recording. Cancel is always shown so the
                    // user can reset after an empty recording too.
                    this._playBtn.Visibility = this._hasRecordingReady ? ViewStates.Visible : ViewStates.Gone;
                    this._cancelBtn.Visibility = ViewStates.Visible;
                    this._status.Text = this._hasRecordingReady ? "Înregistrare pregătită" : "Nu s-a detectat semnal audio de la microfon";
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Called after a successful send and by the cancel button. The background color matches
        /// the permission state, and the recorder file is not deleted.
        /// </summary>
        private void ResetRecordingState()
        {
            this._recBtn.Visibility = ViewStates.Visible;
            this._recBtn.Enabled = true;
            this._recBtn.SetBackgroundResource(this._isRecordingAllowed == true ? Android.Resource.Color.HoloRedLight : Android.Resource.Color.DarkerGray);
            this._hasRecordingReady = false;

            this._playBtn.Visibility = ViewStates.Gone;
            this._cancelBtn.Visibility = ViewStates.Gone;
            this._status.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Plays the recorder's last file. A null path does nothing, and any exception is passed on
        /// to the click handler.
        /// </summary>
        private void PlayRecordedAudio()
        {
            try
            {
                var recordedFile = this._recorder.GetAudioFilePath();

                if (recordedFile != null)
                {
                    this._playBtn.Enabled = false;
                    this._playBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);
                    this._player.Play(recordedFile);
                    this._status.Text = "Se redă mesajul înregistrat...";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Wires panel and button handlers, creates both timers, fills the order text and colors,
        /// then calls Evaluate once. It reads CurrentSavedOrder without null checks, so the view
        /// model must hold an order by now.
        /// </summary>
        private void InitializeDetails()
        {
            // Lets drag handling use the drag view's own touch events, with the drag view set to
            // the expanded header below.
            _slidingLayout.IsUsingDragViewTouchEvents = true;
            // Opening the panel counts as reading everything. The unread counter and blinking
            // stop, the headers swap, the action bar hides, and receipts go out for unread
            // incoming messages. For a highlighted previous order, the highlight flag is cleared
            // in the orders log.
            _slidingLayout.PanelExpanded += async (s, e) =>
            {
                _panelExpanded = true;
                _chatMessageNotificationText.Visibility = ViewStates.Invisible;
                // Reset before the receipt post, so the close check in GoBackAsync passes as soon
                // as the panel opens.
                _viewModel.CurrentUnreadMessagesCount = 0;
                _sendMessageEditText.Selected = true;
                _notificationBlinkTimer.Stop();

                _headerCollapsed.Visibility = ViewStates.Gone;
                _header.Visibility = ViewStates.Visible;

                if (this.MainActivity.SupportActionBar.IsShowing)
                {
                    this.MainActivity.SupportActionBar.Hide();
                }

                // send receipt for reading all incoming unread messages
                var unread = this._viewModel.Messages.Where(m => !m.Outgoing && !m.Read);
                if (unread.Any() == true)
                {
                    // Uses GetAccessTokenLogic, unlike the GetAccessTokenAsync calls elsewhere in
                    // this class.
                    var accessToken = await this.MainActivity.State.AuthorizationDetails.GetAccessTokenLogic();
                    await MainActivity.BackendClient.PostReadReceiptsAsync(accessToken, unread.Select(u => u.Identifier).ToList());
                    // ToList takes a snapshot first, because changing Read inside the deferred
                    // query would change what it enumerates.
                    unread.ToList().ForEach(u =>
                    {
                        u.ReadTimeStamp = DateTime.Now;
                        u.Read = true;
                    });
                }

                // remove highlight from current order in preview list on expanding the details
                if (_viewModel.IsPreviousOrder && _viewModel.CurrentSavedOrder.HasNewMessages)
                {
                    // Only previous orders carry the highlight flag in the log, so current orders
                    // skip this write.
                    MarkOrderAsHavingReadMessages(this._viewModel.CurrentSavedOrder.Code);
                }
            };

            // Hides the keyboard before swapping headers and brings the action bar back, reversing
            // what PanelExpanded did.
            _slidingLayout.PanelCollapsed += (s, e) =>
            {
                HideKeyboard();
                _panelExpanded = false;
                _headerCollapsed.Visibility = ViewStates.Visible;
                _header.Visibility = ViewStates.Gone;

                if (!this.MainActivity.SupportActionBar.IsShowing)
                {
                    this.MainActivity.SupportActionBar.Show();
                }
            };
            // Only the expanded header drags the panel. The collapsed header opens it with a click
            // instead.
            _slidingLayout.DragView = _header;

            // The button handlers below are async lambdas, so they behave like async void. An
            // exception thrown by an awaited call is not caught here.
            _navigationButton.Click += (sender, args) =>
            {
                DisplayMap(_viewModel.CurrentSavedOrder);
            };

            _arrivedButton.Click += async (sender, args) =>
            {
                await NotifyArrivalAsync();
            };

            _closeButton.Click += async (sender, args) =>
            {
                await GoBackAsync();
            };

            _reinstateButton.Click += async (sender, args) =>
            {
                await SendReinstateMessageAsync();
            };

            _requireClientContactButton.Click += async (sender, args) =>
            {
                await AskForClientContactAsync();
            };

            _createAddressRequestButton.Click += async (sender, args) =>
            {
                await CreateAddressRequestAsync();
            };

            _headerCollapsed.Click += (sender, args) =>
            {
                _slidingLayout.ExpandPane();
            };

            _header.Click += (sender, args) =>
            {
                _slidingLayout.CollapsePane();
            };

            _orderDetailsPanelCloseImageView.Click += (sender, args) =>
            {
                _slidingLayout.CollapsePane();
            };

            _orderDetailsPanelRefreshImageView.Click += async (sender, args) =>
            {
                await RefreshMessagesAsync();
            };

            // Both timers are created before the first Evaluate. Only the refresh timer may start
            // now; the blink timer waits for unread messages.
            InitializeTimer();
            InitializeNotificationTimer();

            this._orderAddressText.Text = this._viewModel.CurrentSavedOrder.Address;
            this._orderDetailsPanelFullAddressText.Text = this._viewModel.CurrentSavedOrder.Address;
            // Seeds the contact button from the activity's connection flag. Later changes arrive
            // through Connectivity_ConnectivityChanged.
            this._requireClientContactButton.Enabled = this.MainActivity.IsConnected;

            this._toolbar.Title = this._viewModel.CurrentSavedOrder.Name;
            // The summary text goes through OptionTranslations together with the order option. The
            // panel shows the raw comments.
            this._orderCommentsText.Text = OptionTranslations.ProcessComments(this._viewModel.CurrentSavedOrder.Comments, this._viewModel.CurrentSavedOrder.Option);
            this._orderDetailsPanelCommentsText.Text = this._viewModel.CurrentSavedOrder.Comments;

            // The icon shows whether navigation will use coordinates or the address text, matching
            // the choice made in DisplayMap.
            this._navigationButton.SetBackgroundResource(this._viewModel.CurrentSavedOrder.HasExactLocation ? Resource.Drawable.direct_32 : Resource.Drawable.direcction_32);

            // Called directly so previous orders, which never start the refresh timer, still get
            // their colors, subtitle and buttons.
            Evaluate();
        }

        /// <summary>
        /// Marks as canceled the newest entry by Timestamp in the orders log, not the entry
        /// matching this order's code. An empty log does nothing. A log that fails to parse is
        /// replaced with an empty string.
        /// </summary>
        private void CancelLastOrder()
        {
            var preferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var stringData = preferences?.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);

            if (string.IsNullOrWhiteSpace(stringData))
            {
                return;
            }

            try
            {
                var orders = System.Text.Json.JsonSerializer.Deserialize<List<SavedOrder>>(stringData,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<SavedOrder>();

                // Picks the newest order. An empty list leaves nothing to change, but the list is
                // still written back.
                var foundOrder = orders.OrderByDescending(o => o.Timestamp).FirstOrDefault();

                if (foundOrder != null)
                {
                    foundOrder.IsCanceled = true;
                }

                var edit = preferences.Edit();
                edit?.PutString(ApplicationStrings.ApplicationOrdersLog, JsonSerializer.Serialize(orders));
                edit?.Commit();
            }
            catch
            {
                // A parse failure resets the stored log to an empty string rather than keeping
                // unreadable data.
                var edit = preferences.Edit();
                edit?.PutString(ApplicationStrings.ApplicationOrdersLog, string.Empty);
                edit?.Commit();
            }
        }

        /// <summary>
        /// Sets Minutes to zero on the newest logged order. An empty or unreadable log throws
        /// inside the try, and that is swallowed, so preferences stay unchanged.
        /// </summary>
        private void UpdateLastOrder()
        {
            var preferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var stringData = preferences.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);

            try
            {
                var orders = System.Text.Json.JsonSerializer.Deserialize<List<SavedOrder>>(stringData,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // Chooses by Timestamp, in the same way as CancelLastOrder.
                var foundOrder = orders.OrderByDescending(o => o.Timestamp).FirstOrDefault();

                if (foundOrder != null)
                {
                    foundOrder.Minutes = 0;
                }

                var edit = preferences.Edit();
                edit?.PutString(ApplicationStrings.ApplicationOrdersLog, JsonSerializer.Serialize(orders));
                edit?.Commit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles bid confirmations from the realtime client. A confirmation for this ride that
        /// names a different driver turns the screen into canceled mode. A confirmation for another
        /// ride, or for this driver, changes nothing.
        /// </summary>
        private void ConfirmationData(object sender, NotifyConfirmBidderResponseModel confirmedBidderNotification)
        {
            // refreshing the current order screen
            if (this._viewModel.CurrentSavedOrder?.Code != confirmedBidderNotification.RideIdentifier)
            {
                return;
            }

            // The driver check compares against this device's registration code. A confirmation
            // that names this driver leaves the screen as it is.
            if (confirmedBidderNotification.DriverUserId != this.MainActivity.RegistrationCode)
            {
                // run on ui thread cause OnConfirmationData is not on UI thread
                this.MainActivity.RunOnUiThread(() =>
                {
                    // disable refreshing the current timer
                    _refreshTimer.Stop();

                    // Stops the refresh timer first, so Evaluate stops repainting colors and
                    // subtitle over the canceled look, then marks the newest log entry canceled.
                    this.CancelLastOrder();
                    // should switch to canceled mode
                    this._rideCancelPlayer?.Start();
                    // The close button's fourth ancestor is the same layout that Evaluate colors.
                    // Here both it and the toolbar turn red.
                    this._toolbar.SetBackgroundResource(Resource.Color.rosu_info);
                    (this._closeButton?.Parent?.Parent?.Parent?.Parent as RelativeLayout)?.SetBackgroundResource(Resource.Color.rosu_info);
                    this._orderCommentsText.Text += "(ANULATĂ)";
                    this._requireClientContactButton.Visibility = ViewStates.Invisible;
                    this._navigationButton.Visibility = ViewStates.Invisible;

                    // Setting NotifiedArrival lets GoBackAsync close a canceled ride without an
                    // arrival notice. IsCanceled makes the close re-enable notifications instead
                    // of setting occupancy.
                    this._viewModel.CurrentSavedOrder.IsCanceled = true;
                    this._viewModel.CurrentSavedOrder.NotifiedArrival = true;
                    this._arrivedButton.Visibility = ViewStates.Invisible;
                    this._toolbar.SetTitle(Resource.String.rideCanceled);
                    this._toolbar.SetSubtitle(Resource.String.rideCanceledShort);
                });
            }
        }

        /// <summary>
        /// Records the arrival in UTC, which drives the waiting time shown by Evaluate for
        /// non-current orders. For current orders, it zeroes the newest log entry's minutes. The
        /// button is hidden before the client call, so a second tap cannot send again.
        /// </summary>
        private async Task NotifyArrivalAsync()
        {
            this._viewModel.CurrentSavedOrder.Arrival = DateTime.UtcNow;
            if (this._viewModel.CurrentSavedOrder.IsCurrent)
            {
                UpdateLastOrder();
            }

            // get notified silently by the listener when hes also sending the mentioned notification
            this._viewModel.CurrentSavedOrder.NotifiedArrival = true;
            this._arrivedButton.Visibility = ViewStates.Invisible;

            // notify client arival
            await this._viewModel.Client.NotifyArrivalAsync(this._viewModel.CurrentSavedOrder.Code);
        }

        private void InitializeTimer()
        {
            // One-second ticks repaint the countdown. System.Timers raises Elapsed on a
            // thread-pool thread, which is why Evaluate marshals to the UI.
            _refreshTimer = new System.Timers.Timer
            {
                Interval = 1000
            };
            _refreshTimer.Elapsed += (sender, args) =>
            {
                Evaluate();
            };

            // Previous orders have no countdown, so their timer is created but never started.
            if (this._viewModel.IsPreviousOrder == false && _refreshTimer.Enabled == false)
            {
                _refreshTimer.Start();
            }
        }

        private void InitializeNotificationTimer()
        {
            // A 750 ms period. Six ticks make one reminder cycle in EvaluateNotification, about
            // 4.5 seconds.
            _notificationBlinkTimer = new System.Timers.Timer
            {
                Interval = 750
            };
            _notificationBlinkTimer.Elapsed += (sender, args) =>
            {
                EvaluateNotification();
            };
        }

        /// <summary>
        /// Runs on a timer thread and only the color change goes to the UI thread. From a cycle of
        /// 0, ticks 1 to 6 raise it to 6. Tick 7 sees 6 &gt; 5, plays the reminder and restarts at
        /// 1, so a reminder sounds every six ticks after the first.
        /// </summary>
        private void EvaluateNotification()
        {
            // stop notifications when new messages are received
            if (this._viewModel.CurrentUnreadMessagesCount == 0)
            {
                this._notificationBlinkTimer.Stop();
                return;
            }

            // The count survives recreation because it is stored in the view model, so the
            // reminder rhythm continues across rotations.
            if (this._viewModel.CurrentNotificationCycle > 5)
            {
                // play reminder audio signal in a proper interval
                this._viewModel.CurrentNotificationCycle = 0;
                this._chatReminderPlayer?.Start();
            }

            this._viewModel.CurrentNotificationCycle++;

            // Red when the cycle is 1 or less, black otherwise. The text therefore flashes red for
            // one tick in every six.
            this.MainActivity.RunOnUiThread(() =>
            {
                // run on ui thread cause layout update is not on UI thread
                this._chatMessageNotificationText.SetTextColor(this._viewModel.CurrentNotificationCycle > 1 ?  Color.Black : Color.Red);
            });
        }

        /// <summary>
        /// Repaints status from the clock and the order, on the UI thread. Toolbar colors,
        /// subtitle, the arrived and contact buttons, and the address request button all follow
        /// from the order state. Exceptions are reported along with which object was null.
        /// </summary>
        private void Evaluate()
        {
            this.MainActivity.RunOnUiThread(() =>
            {
                // run on ui thread cause layout update is not on UI thread
                var layoutMovilizare = this._closeButton?.Parent?.Parent?.Parent?.Parent as RelativeLayout;

                // A failure in any step skips the rest of this repaint. The next tick tries again.
                try
                {
                    var lastThirtySeconds = LastThirtySeconds();
                    var formattedRemaining = GetFormattedRemainingTime();

                    // Current orders are red in the last 30 seconds around expiry and green
                    // otherwise. Non-current orders are black.
                    this._toolbar.SetBackgroundResource(this._viewModel.CurrentSavedOrder.IsCurrent ? lastThirtySeconds ? Resource.Color.rosu_info : Resource.Color.green_info : Resource.Color.negru_finalizat);
                    layoutMovilizare?.SetBackgroundResource(this._viewModel.CurrentSavedOrder.IsCurrent ? Resource.Color.round_button : Resource.Color.round_button_black);
                    this._orderAddressText.SetTextColor(this._viewModel.CurrentSavedOrder.IsCurrent ? Color.White : Color.Black);

                    // Canceled wins. A current order shows the in-progress text during its first
                    // ten seconds, then the remaining time. A non-current order shows the waiting
                    // time once arrived, else the previous-order label.
                    this._toolbar.Subtitle = !this._viewModel.CurrentSavedOrder.IsCanceled
                        ? this._viewModel.CurrentSavedOrder.IsCurrent
                            ? FirstTenSeconds() ? "Comandă în curs" : formattedRemaining
                            : (this._viewModel.CurrentSavedOrder.Arrival.HasValue ? GetFormattedWaitingTime() : "Comandă anterioară")
                        : "ANULATĂ";

                    // Example: a current order 150 m away keeps the button hidden. At 80 m it
                    // shows, until NotifyArrivalAsync sets NotifiedArrival. Non-current orders
                    // show it whenever arrival is not yet notified.
                    var arrivedVisibility = (this._viewModel.CurrentSavedOrder.IsCurrent == false || this.IsNear) && !this._viewModel.CurrentSavedOrder.NotifiedArrival
                        ? ViewStates.Visible
                        : ViewStates.Invisible;
                    this._arrivedButton.Visibility = arrivedVisibility;

                    var callAllowedAfterSeconds = GetCallAllowedTime();
                    // The zero value from GetCallAllowedTime means calls are off or the order is
                    // previous. In that case the button keeps whatever visibility it already had.
                    if (callAllowedAfterSeconds.TotalSeconds > 1)
                    {
                        // Once a contact request was sent, the button stays hidden for the rest of
                        // this order.
                        this._requireClientContactButton.Visibility = this._viewModel.AskedForClientContact
                            ? ViewStates.Gone
                            : ViewStates.Visible;
                    }

                    // Only previous orders can report an address problem. The button mirrors
                    // whether a request was already created.
                    if (this._viewModel.IsPreviousOrder)
                    {
                        this._createAddressRequestButton.Enabled =
                            this._viewModel.CurrentSavedOrder.CreatedAddressRequest == false;
                        this._createAddressRequestButton.Text =
                            this._viewModel.CurrentSavedOrder.CreatedAddressRequest
                                ? Resources.GetString(Resource.String.addressRequestProcessing)
                                : Resources.GetString(Resource.String.orderAddressRequest);
                        this._createAddressRequestButton.SetBackgroundResource(
                            this._viewModel.CurrentSavedOrder.CreatedAddressRequest
                                ? Android.Resource.Color.Transparent
                                : Resource.Drawable.direcction_32);

                        if (this._viewModel.CurrentSavedOrder.CreatedAddressRequest)
                        {
                            this._createAddressRequestButton.SetTextColor(Color.Gray);
                        }

                        this._createAddressRequestButton.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        this._createAddressRequestButton.Visibility = ViewStates.Gone;
                    }
                }
                catch (Exception e)
                {
                    // Only null or ok flags are attached, no order data.
                    Crashes.TrackError(e, new Dictionary<string, string>
                    {
                        { "_viewModel.CurrentSavedOrder", this._viewModel?.CurrentSavedOrder == null ? "null" : "ok" },
                        { "_viewModel", this._viewModel == null ? "null" : "ok" },
                        { "layout", layoutMovilizare == null ? "null" : "ok" },
                    });
                }
            });
        }

        /// <summary>
        /// Both timers are stopped and dropped. The Elapsed removals use new lambda instances.
        /// </summary>
        private void ClearTimers()
        {
            if (_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Elapsed -= (sender, args) =>
                {
                    Evaluate();
                };
                _refreshTimer = null;
            }

            if (_notificationBlinkTimer != null)
            {
                _notificationBlinkTimer.Stop();
                _notificationBlinkTimer.Elapsed -= (sender, args) =>
                {
                    EvaluateNotification();
                };
                _notificationBlinkTimer = null;
            }
        }

        /// <summary>
        /// Uses the absolute value, so it is true from 30 s before expiry until 30 s after. With 5
        /// minutes and 4m40s elapsed, the value is 20 and the result true. At 6 minutes elapsed the
        /// value is 60 and the result false.
        /// </summary>
        private bool LastThirtySeconds()
        {
            return Math.Abs(GetRemainingTime().TotalSeconds) < 31;
        }

        /// <summary>
        /// With 5 minutes the threshold is 290. At 5 s elapsed the absolute remaining time is 295,
        /// which is true. At 15 s it is 285, which is false. With Minutes 0 the threshold is -10,
        /// so the result is always true.
        /// </summary>
        private bool FirstTenSeconds()
        {
            // check if timer will change to remaining display
            return Math.Abs(GetRemainingTime().TotalSeconds) > (this._viewModel.CurrentSavedOrder.Minutes * 60 - 10);
        }

        /// <summary>
        /// Time since the order timestamp, used only to know whether more than a second has passed.
        /// Zero when calls are not allowed or the order is previous.
        /// </summary>
        private TimeSpan GetCallAllowedTime()
        {
            if (this._viewModel?.State?.AllowCall != true)
            {
                return TimeSpan.Zero;
            }

            if (this._viewModel.IsPreviousOrder)
            {
                return TimeSpan.Zero;
            }

            // Compared with UtcNow, so the order Timestamp is treated as UTC.
            var currentTime = DateTime.UtcNow;
            return currentTime.Subtract(this._viewModel.CurrentSavedOrder.Timestamp);
        }

        /// <summary>
        /// Negative before expiry, positive after. Example: created 10:00 with 5 minutes, at 10:03
        /// the result is -2 minutes.
        /// </summary>
        private TimeSpan GetRemainingTime()
        {
            var orderExpiredAt = this._viewModel.CurrentSavedOrder.Timestamp.AddMinutes(this._viewModel.CurrentSavedOrder.Minutes);
            var currentTime = DateTime.UtcNow;

            return currentTime.Subtract(orderExpiredAt);
        }

        /// <summary>
        /// Zero until arrival has been recorded.
        /// </summary>
        private TimeSpan GetWaitingTime()
        {
            if (this._viewModel?.CurrentSavedOrder?.Arrival == null)
            {
                return TimeSpan.Zero;
            }

            var currentTime = DateTime.UtcNow;

            return currentTime.Subtract(this._viewModel.CurrentSavedOrder.Arrival.Value);
        }

        /// <summary>
        /// The custom TimeSpan format shows no sign and no hours. -2:30 becomes "2m 30s", and
        /// 1h05m00s becomes "5m 0s".
        /// </summary>
        private string GetFormattedRemainingTime()
        {
            var timeSpan = GetRemainingTime();
            var formatted = timeSpan.ToString(@"m\m\ s\s");
            return formatted.ToLower();
        }

        private string GetFormattedWaitingTime()
        {
            var timeSpan = GetWaitingTime();
            var formatted = timeSpan.ToString(@"m\m\ s\s");
            return formatted.ToLower();
        }

        /// <summary>
        /// Returns the view model's order, which is null after PerformCleanup.
        /// </summary>
        public SavedOrder GetSavedOrder()
        {
            return this._viewModel.CurrentSavedOrder;
        }

        /// <summary>
        /// async void handler for the adapter's special message action. It dials a known client
        /// number directly, else asks the backend for a proxy number.
        /// </summary>
        private async void Messages_OnPerformSpecialActionClick(object sender, EventArgs e)
        {
            // open phone app delegated action
            if (string.IsNullOrWhiteSpace(this._clientPhoneNumber))
            {
                await this.TryToPerformProxyCallAsync();
            }
            else
            {
                PhoneDialer.Open(this._clientPhoneNumber);
            }
        }

        /// <summary>
        /// Disables the button before the activity check, so an inactive account leaves it disabled
        /// with no request sent. On success, it hides the button, records the request and adds a
        /// local notice with a fresh GUID identifier, then opens the panel to show it.
        /// </summary>
        private async Task AskForClientContactAsync()
        {
            _requireClientContactButton.Enabled = false;

            var state = this.MainActivity.State;
            if (state.IsActivated == false || state.IsDeactivated == true)
            {
                return;
            }

            var accessToken = await state.AuthorizationDetails.GetAccessTokenAsync();
            await this.MainActivity.BackendClient.PostAskClientContactAsync(accessToken, this._viewModel.CurrentSavedOrder.Code);

            this._viewModel.AskedForClientContact = true;
            this._requireClientContactButton.Visibility = ViewStates.Gone;

            // The local notice is added as already read and outgoing, so it never counts as unread
            // or gets a receipt.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var specialIdentifier = Guid.NewGuid().ToString();

                var chatMessage = new ChatMessage
                {
                    Identifier = specialIdentifier,
                    Content = "Cerere de apelare a clientului trimisă, așteptați permisiunea dispeceratului",
                    Outgoing = true,
                    Special = true,
                    Read = true,
                    TimeStamp = DateTime.Now,
                    HasAudio = false,
                };

                this._viewModel.Messages.Add(chatMessage);
                MessagesAdapter.Add(chatMessage);
                this._viewModel.MessagesSet.Add(specialIdentifier);
                this._chatInScreenPlayer?.Start();

                // show call request sent message
                if (_slidingLayout.IsExpanded == false)
                {
                    _slidingLayout.ExpandPane();
                }
            });
        }

        /// <summary>
        /// The access token is fetched before showing the dialog, and the positive handler reuses
        /// it. Inactive or deactivated accounts get no dialog.
        /// </summary>
        private async Task CreateAddressRequestAsync()
        {
            if (this.MainActivity.State.IsActivated == false || this.MainActivity.State.IsDeactivated == true)
            {
                return;
            }

            var accessToken = await this.MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle($"Raportează o problemă cu adresa \"{this._viewModel.CurrentSavedOrder.Address}\"");

            var input = new EditText(this.Activity)
            {
                Hint = "Detaliază problema..."
            };

            input.SetLines(3);
            builder.SetView(input);

            // Standard dialog buttons dismiss the dialog. A blank entry shows a toast and the
            // dialog is gone, so the user must open it again.
            builder.SetPositiveButton("Raportează", async (o, e) =>
            {
                var content = input.Text;
                if (string.IsNullOrWhiteSpace(content))
                {
                    Toast.MakeText(this.Activity, "Detaliați problema cu adresa!", ToastLength.Long)?.Show();
                    return;
                }

                // The message body starts with a line naming this cab, then the user's text.
                await this.MainActivity.BackendClient.PostCreateAddressRequestAsync(accessToken, this._viewModel.CurrentSavedOrder.Address,
                    this._viewModel.CurrentSavedOrder.Code, $"Indicativ {this._viewModel.State.CabIdentifier}{Environment.NewLine}{content}");

                this._viewModel.CurrentSavedOrder.CreatedAddressRequest = true;
                this._createAddressRequestButton.Enabled = false;
                this._createAddressRequestButton.Text = Resources.GetString(Resource.String.addressRequestProcessing);
                this._createAddressRequestButton.SetBackgroundResource(Android.Resource.Color.Transparent);
                this._createAddressRequestButton.SetTextColor(Color.Gray);
                this._createAddressRequestButton.Visibility = ViewStates.Visible;

                // Persists the flag to the orders log, so the button stays in its processing state
                // when the order is opened again.
                this.MarkOrderAsHavingCreatedAddressRequest(this._viewModel.CurrentSavedOrder.Code);
            });

            builder.SetNegativeButton("Renunță", delegate { });
            builder.Show();
        }

        /// <summary>
        /// Asks the backend for a temporary number for this ride and opens the dialer with it. An
        /// empty answer shows an explanation dialog. A device without a dialer gets a toast and a
        /// crash report.
        /// </summary>
        private async Task TryToPerformProxyCallAsync()
        {
            var state = this.MainActivity.State;
            if (state.IsActivated == false || state.IsDeactivated == true)
            {
                return;
            }

            var accessToken = await state.AuthorizationDetails.GetAccessTokenAsync();
            var temporaryPhoneNumber = await this.MainActivity.BackendClient.CreateProxySessionAsync(accessToken, this._viewModel.CurrentSavedOrder.Code);
            
            if (string.IsNullOrWhiteSpace(temporaryPhoneNumber) == false)
            {
                try
                {
                    PhoneDialer.Open(temporaryPhoneNumber);
                }
                catch (FeatureNotSupportedException ex)
                {
                    Toast.MakeText(this.MainActivity, $"Dispozitivul dumnevoastră nu acceptă efectuarea unui apel telefonic. Asigurați-vă că aveți numărul de telefon de pe care sunați înregistrat corect în sistem.", ToastLength.Long)?.Show();
                    Crashes.TrackError(ex);
                }
            }
            else
            {
                var builder = new AlertDialog.Builder(this.Activity);
                builder.SetTitle("Nu se poate apela");
                builder.SetMessage($"Momentan nu se poate folosi centrala pentru a contacta clientul direct. Luați legătura cu dispeceratul pentru confirmare.");
                builder.SetNegativeButton("Am înțeles", delegate { });
                builder.Show();
            }
        }

        /// <summary>
        /// Only NetworkAccess.Internet counts. Local, constrained or unknown access is treated as
        /// offline.
        /// </summary>
        private bool GetConnectionStatus(NetworkAccess access)
        {
            if (access == NetworkAccess.Internet)
            {
                // Internet access is available
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when there is no order, when the latitude is exactly zero, or when the
        /// order has no exact location. The passive provider name only labels the Location object.
        /// </summary>
        private Android.Locations.Location GetOrderLocation()
        {
            var order = this._viewModel.CurrentSavedOrder;
            if (order == null || order.Latitude == 0 || order.HasExactLocation == false)
            {
                return null;
            }

            return new Android.Locations.Location(LocationManager.PassiveProvider)
            {
                Latitude = (double)_viewModel.CurrentSavedOrder.Latitude,
                Longitude = (double)_viewModel.CurrentSavedOrder.Longitude
            };
        }

        /// <summary>
        /// Does nothing when no view has focus, because hiding the keyboard needs a window token.
        /// </summary>
        public void HideKeyboard()
        {
            var activity = this.MainActivity;
            if (activity.GetSystemService(Android.Content.Context.InputMethodService) is InputMethodManager inputMethodManager)
            {
                var token = activity.CurrentFocus?.WindowToken;
                
                if (token != null)
                {
                    inputMethodManager.HideSoftInputFromWindow(token, 0);
                    activity.Window?.DecorView?.ClearFocus();
                }
            }
        }

        /// <summary>
        /// Exact coordinates are preferred. Otherwise the address text is given to the navigation
        /// apps as a query.
        /// </summary>
        private void DisplayMap(SavedOrder order)
        {
            if (order.HasExactLocation)
            {
                OpenMap((double)order.Latitude, (double)order.Longitude);
            }
            else
            {
                OpenMap(order.Address);
            }
        }

        /// <summary>
        /// Builds a chooser around the Google Maps navigation intent and offers the Waze intent as
        /// an extra choice. Both intents are pinned to their packages, so only those two apps
        /// appear.
        /// </summary>
        private void OpenMap(string address)
        {
            var wazeUrl = $"https://waze.com/ul?q={address}&navigate=yes";
            var wazeUri = Android.Net.Uri.Parse(wazeUrl);

            var wazeIntent = new Intent(Intent.ActionView, wazeUri);
            wazeIntent.SetPackage("com.waze");

            var googleNavigationUrl = $"google.navigation:q={address}&dir_action=drive";
            var googleNavigationUri = Android.Net.Uri.Parse(googleNavigationUrl);
            var googleMapIntent = new Intent(Intent.ActionView, googleNavigationUri);
            googleMapIntent.SetPackage("com.google.android.apps.maps");

            var chooserIntent = Intent.CreateChooser(googleMapIntent, "Alege navigația");
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, new[] { wazeIntent });

            StartActivity(chooserIntent);
        }

        private void OpenMap(double lat, double lng)
        {
            // Invariant culture keeps a dot as the decimal separator, for example 44.43 rather
            // than 44,43, so the URIs parse the same in any locale.
            var latitude = lat.ToString(CultureInfo.InvariantCulture);
            var longitude = lng.ToString(CultureInfo.InvariantCulture);
            var wazeUrl = $"https://waze.com/ul?ll={latitude},{longitude}&navigate=yes";
            var wazeUri = Android.Net.Uri.Parse(wazeUrl);

            var wazeIntent = new Intent(Intent.ActionView, wazeUri);
            wazeIntent.SetPackage("com.waze");

            var googleNavigationUrl = $"google.navigation:q={latitude},{longitude}&dir_action=drive";
            var googleNavigationUri = Android.Net.Uri.Parse(googleNavigationUrl);
            var googleMapIntent = new Intent(Intent.ActionView, googleNavigationUri);
            googleMapIntent.SetPackage("com.google.android.apps.maps");

            var chooserIntent = Intent.CreateChooser(googleMapIntent, "Alege navigația");

            chooserIntent.PutExtra(Intent.ExtraInitialIntents, new[] { wazeIntent });
            StartActivity(chooserIntent);
        }

        /// <summary>
        /// remove highlight from current order in preview list on expanding the details
        /// </summary>
        private void MarkOrderAsHavingReadMessages(string identifier)
        {
            // Looks up the logged order by code and clears its new-messages flag. An unreadable
            // log is treated as empty, and then nothing is written, unlike CancelLastOrder, which
            // resets the log.
            var preferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var stringData = preferences?.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);

            var orders = new List<SavedOrder>();
            if (string.IsNullOrWhiteSpace(stringData) == false)
            {
                try
                {
                    orders = System.Text.Json.JsonSerializer.Deserialize<List<SavedOrder>>(stringData, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<SavedOrder>();
                }
                catch
                {
                }
            }

            var found = orders.FirstOrDefault(c => c.Code == identifier);
            if (found != null)
            {
                found.HasNewMessages = false;

                var edit = preferences?.Edit();
                edit?.PutString(ApplicationStrings.ApplicationOrdersLog, JsonSerializer.Serialize(orders));
                edit?.Commit();
            }
        }

        /// <summary>
        /// Same read, find and write steps as MarkOrderAsHavingReadMessages, setting
        /// CreatedAddressRequest on the entry with the matching code. A missing entry or an
        /// unreadable log leaves preferences untouched.
        /// </summary>
        private void MarkOrderAsHavingCreatedAddressRequest(string identifier)
        {
            var preferences = Application.Context.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var stringData = preferences?.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);

            var orders = new List<SavedOrder>();
            if (string.IsNullOrWhiteSpace(stringData) == false)
            {
                try
                {
                    orders = System.Text.Json.JsonSerializer.Deserialize<List<SavedOrder>>(stringData, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<SavedOrder>();
                }
                catch
                {
                }
            }

            var found = orders.FirstOrDefault(c => c.Code == identifier);
            if (found != null)
            {
                found.CreatedAddressRequest = true;

                var edit = preferences?.Edit();
                edit?.PutString(ApplicationStrings.ApplicationOrdersLog, JsonSerializer.Serialize(orders));
                edit?.Commit();
            }
        }
    }
}
