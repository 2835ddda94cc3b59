/*
 * Shows the chat between the cab and dispatch: it lists messages, sends text or a recorded voice
 * clip, plays recordings, and reacts to realtime messages, read receipts and connection changes.
 * OnCreate builds the view model, recorder and player and copies the activity state into the view
 * model; OnCreateView wires the buttons and the list adapter; OnStart runs RefreshMessagesAsync,
 * which syncs history from the backend, stores messages and audio, sends read receipts, fills the
 * adapter and then subscribes to the realtime client through StartHub. Each message is kept in
 * three places that the handlers update together: the messages store, the activity state's
 * DispatchMessages list and the adapter. Sends are serialized by a semaphore, and the recording
 * flow is tracked by _hasRecordingReady plus button visibility until ResetRecordingState clears
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;

using Evnolio.Mobile.Communications.Common.Models.Api;

using Google.Android.Material.ImageView;

using Plugin.AudioRecorder;
using Microsoft.AppCenter.Crashes;

using Pilot.Services;
using Pilot.Logic;
using Pilot.Logic.Models;
using System.Threading;
using static Android.Icu.Text.CaseMap;
using Android.Media;
using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Android.Content;

namespace Pilot
{
    public class DispatchCommunicationFragment : AndroidX.Fragment.App.Fragment, IMenuProvider
    {
        /// <summary>
        /// Set by RecordAudioAsync when a recording ends with a non-blank file path and cleared
        /// only by ResetRecordingState; it decides whether a send attaches audio, which text a send
        /// uses, and what the status line shows after playback.
        /// </summary>
        private bool _hasRecordingReady;
        /// <summary>
        /// Read from the RecordAudio permission each time the view is created; it picks the touch
        /// or the click handler for the record button and the button's colour on reset.
        /// </summary>
        private bool _isRecordingAllowed;
        /// <summary>
        /// Taken from ViewModelProvider, so the store, state and realtime client it holds can
        /// outlive a recreated fragment.
        /// </summary>
        private DispatchCommunicationViewModel _viewModel;
        /// <summary>
        /// False while RefreshMessagesAsync runs and set back to true only when it reaches its end;
        /// OnMenuItemSelected refuses most items while it is false.
        /// </summary>
        private bool _areMessagesRefreshed;
        /// <summary>
        /// Initial count of one, so only one send can be in progress at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

        private AudioRecorderService _recorder;
        private AudioPlayer _player;

        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private ShapeableImageView _recBtn;
        private ShapeableImageView _playBtn;
        private ShapeableImageView _cancelBtn;
        private ShapeableImageView _sendlBtn;
        private TextView _status;
        private ListView _messagesListView;
        private EditText _sendMessageEditText;
        /// <summary>
        /// Short sound for an incoming message; recreated with each view and released on detach.
        /// </summary>
        private MediaPlayer _chatInScreenPlayer;

        private MessageListViewAdapter MessagesAdapter { get; set; }
        /// <summary>
        /// Null when the fragment is detached or hosted by another activity type, which several
        /// handlers check before use.
        /// </summary>
        private MainActivity MainActivity => Activity as MainActivity;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // After a restore in a process other than the one the activity recorded, setup is
                // skipped and the fields set below stay null.
                if (savedInstanceState != null && Process.MyPid() != int.Parse(this.MainActivity.SavedProcessID))
                    return;

                // create view model;
                _viewModel = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(DispatchCommunicationViewModel))) as DispatchCommunicationViewModel ?? new DispatchCommunicationViewModel();

                // A view model kept from earlier keeps its existing store.
                _viewModel.MessagesStore ??= new DispatchMessagesStore();

                // Both automatic stops are off, so a recording lasts until StopRecording is called
                // from the touch Up event.
                _recorder = new AudioRecorderService { StopRecordingOnSilence = false, StopRecordingAfterTimeout = false };

                _player = new AudioPlayer();
                // Playback end restores the play button and the status line.
                _player.FinishedPlaying += Player_FinishedPlaying;

                // State is filled only once per view model, and the activity state is loaded first
                // if it is still empty. The view and OnStart run during that wait, so the setup
                // above comes first and they treat a missing state as not activated.
                if (_viewModel.State == null)
                {
                    if (this.MainActivity.State == null)
                    {
                        await this.MainActivity.RefreshApplicationStateAsync();
                    }
                    _viewModel.State = this.MainActivity.State;
                }
            }
            catch (Exception ex)
            {
                // The cab identifier, or the text null when the activity is missing, goes with the
                // report; the error is then rethrown wrapped with the fragment and method name.
                Crashes.TrackError(ex, new Dictionary<string, string> { { nameof(MainActivity.CabIdentifier), MainActivity?.CabIdentifier ?? "null" } });
                throw new Exception(nameof(DispatchCommunicationFragment) + " - " + nameof(OnCreate), ex);
            }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The menu provider is bound to the view lifecycle and active only while resumed, so
            // it goes away with the view.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            // The toolbar belongs to the activity, so its title and colour are set here for every
            // view this fragment creates.
            _toolbar = MainActivity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);
            _toolbar.SetAppearanceDetails("Comunicare dispecerat", string.Empty, Resource.Color.default_cab_material_toolbar_color);

            var view = inflater.Inflate(Resource.Layout.fragment_dispatch_chat, container, false);

            _recBtn = (ShapeableImageView)view.FindViewById(Resource.Id.RecBtn);
            _playBtn = (ShapeableImageView)view.FindViewById(Resource.Id.PlayBtn);
            _cancelBtn = (ShapeableImageView)view.FindViewById(Resource.Id.CancelBtn);
            _sendlBtn = (ShapeableImageView)view.FindViewById(Resource.Id.SendlBtn);

            _status = (TextView)view.FindViewById(Resource.Id.Status);

            _sendMessageEditText = (EditText)view.FindViewById(Resource.Id.chat_dispatch_message_edit_text);
            // A player left from an earlier view is released before a new one is created, since
            // the view can be created more than once.
            _chatInScreenPlayer?.Release();
            _chatInScreenPlayer = MediaPlayer.Create(MainActivity, Resource.Raw.chat_in_screen);

            _playBtn.Click += PlayButton_Click;
            _cancelBtn.Click += CancelBtn_Click;
            _sendlBtn.Click += SendButton_Click;

            // With the permission granted, holding the button records; without it, a click opens a
            // permission dialog and the button is shown grey.
            _isRecordingAllowed = ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.RecordAudio) == Permission.Granted;

            if (_isRecordingAllowed)
            {
                _recBtn.Touch += RecBtn_Touch;
            }
            else
            {
                _recBtn.Click += RecBtn_Click;
                _recBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);
            }

            // The adapter starts empty and is filled by Init in RefreshMessagesAsync.
            MessagesAdapter = new MessageListViewAdapter(this.MainActivity, new List<ChatMessage>());
            MessagesAdapter.OnPlayButtonClick += Messages_OnPlayButtonClick;
            _messagesListView = view.FindViewById<ListView>(Resource.Id.chat_listView);
            if (_messagesListView != null)
            {
                _messagesListView.Adapter = MessagesAdapter;
            }

            // For a missing, inactive or deactivated cab, one empty message is added and the list
            // stacks from the top; RefreshMessagesAsync then skips its work, so this placeholder
            // stays.
            if (this.MainActivity.State?.IsActivated != true || this.MainActivity.State.IsDeactivated)
            {
                _messagesListView.StackFromBottom = false;
                MessagesAdapter.Add(new ChatMessage());
            }

            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();
            // The history is refreshed on every start, and the await returns control to the
            // platform while it runs.
            await RefreshMessagesAsync();
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Unsubscribing stops realtime handlers from touching this fragment once it has no
            // activity.
            UnregisterEvents();
            ReleaseMediaPlayers();
        }

        private void ReleaseMediaPlayers()
        {
            _chatInScreenPlayer?.Release();
            _chatInScreenPlayer = null;
        }
        /// <summary>
        /// The adapter passes the identifier of the message whose play button was tapped.
        /// </summary>
        private void Messages_OnPlayButtonClick(object sender, string messageId)
        {
            PlaySpecifiedRecording(messageId);
        }

        private async void SendButton_Click(object sender, EventArgs e)
        {
            // Sends run one at a time, so a double tap cannot post the same text or recording
            // twice. The finally releases the semaphore on every exit path, failures included, so
            // later sends never wait forever.
            await _semaphoreSlim.WaitAsync();
            StreamContent fileStreamContent = null;

            try
            {
                // With blank text and no recording there is nothing to send.
                if (string.IsNullOrWhiteSpace(_sendMessageEditText.Text) && !_hasRecordingReady)
                {
                    return;
                }

                // A recording-only message gets a fixed label as its text content.
                var textContent = string.IsNullOrWhiteSpace(_sendMessageEditText.Text) == false ? _sendMessageEditText.Text : "Înregistrare audio";
                var state = this.MainActivity.State;

                // Nothing is sent unless authorization is valid and the cab is activated and not
                // deactivated.
                if (state.AuthorizationDetails.IsValid == false || state.IsDeactivated || state.IsActivated == false)
                {
                    return;
                }

                var token = await state.AuthorizationDetails.GetAccessTokenAsync();

                Byte[] audioData = null;

                if (_hasRecordingReady)
                {
                    // The recording is uploaded as a stream with an audio/wave type, and the same
                    // file is also read into bytes so the local store keeps its own copy.
                    fileStreamContent = new StreamContent(_recorder.GetAudioFileStream());
                    fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("audio/wave");
                    audioData = await System.IO.File.ReadAllBytesAsync(_recorder.GetAudioFilePath());
                }

                var sendResult = await this.MainActivity.BackendClient.PostDispatchMessagesAsync(token, textContent, fileStreamContent);
                // An empty result counts as not accepted: the text and the recording stay in place
                // for another try.
                if (string.IsNullOrEmpty(sendResult))
                {
                    return;
                }

                // The message takes the identifier the server returned, and HasAudio is read
                // before ResetRecordingState clears the flag.
                var message = new ChatMessage
                {
                    Identifier = sendResult,
                    Author = state.CabIdentifier,
                    Content = textContent,
                    Outgoing = true,
                    Read = false,
                    TimeStamp = DateTime.Now,
                    HasAudio = _hasRecordingReady,
                };

                // Store, adapter and state list are updated in turn so all three hold the new
                // message.
                await _viewModel.MessagesStore.StoreMessageAsync(message, audioData);
                MessagesAdapter.Add(message);

                state.DispatchMessages.Add(message);

                // Input is cleared only after the message was accepted and stored.
                _sendMessageEditText.Text = string.Empty;
                ResetRecordingState();
            }
            catch (Exception ex)
            {
                // The text and the recording stay in place, as for a send that was not accepted.
                Crashes.TrackError(ex);
            }
            finally
            {
                fileStreamContent?.Dispose();
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Only messages whose context type is dispatch-communication are handled; others are left
        /// to other listeners.
        /// </summary>
        private async void Client_OnDispatchMessageReceived(object sender, MessageRequestModel e)
        {
            if (e.Context.ContextType != "dispatch-communication")
            {
                return;
            }

            // The subscription can outlive the activity, so a detached fragment ignores the
            // message.
            if (this.MainActivity == null)
            {
                return;
            }

            var state = this.MainActivity.State;

            // Here only deactivation is checked, not activation as in the send path.
            if (state.AuthorizationDetails.IsValid == false || state.IsDeactivated)
            {
                return;
            }

            var token = await state.AuthorizationDetails.GetAccessTokenAsync();

            Byte[] audioData = null;
            if (e.HasAudio)
            {
                // The audio is downloaded before storing, so the stored message can be played
                // without another request.
                audioData = await this.MainActivity.BackendClient.GetDispatchMessageAudioAsync(token, e.MessageUniqueIdentifier);
            }

            // Incoming messages are marked read at once with the current time, because the open
            // chat shows them; a receipt is posted at the end.
            var message = new ChatMessage
            {
                Identifier = e.MessageUniqueIdentifier,
                Author = "Dispecerat",
                Outgoing = false,
                Content = e.TextContent,
                Read = true,
                TimeStamp = e.Timestamp,
                ReadTimeStamp = DateTime.Now,
                HasAudio = e.HasAudio,
            };


            // The sound plays once the audio is downloaded, before the message and its audio are
            // stored.
            _chatInScreenPlayer?.Start();

            await _viewModel.MessagesStore.StoreMessageAsync(message, audioData);
            state.DispatchMessages.Add(message);

            // The adapter is changed on the UI thread; the store and state list are updated before
            // it.
            Activity.RunOnUiThread(() => { MessagesAdapter.Add(message); });

            // The server is told this single message has been read.
            await this.MainActivity.BackendClient.PostReadReceiptsAsync(token, new List<string> { e.MessageUniqueIdentifier });
        }

        /// <summary>
        /// The receipt's identifiers are marked read in the store, then the state list is replaced
        /// by the store's full list and the adapter is reset from it on the UI thread, so all three
        /// agree.
        /// </summary>
        private async void Client_OnReceiptReceived(object sender, DispatchMessageReadReceipt e)
        {
            if (this.MainActivity == null)
            {
                return;
            }

            await _viewModel.MessagesStore.MarkAsReadAsync(e.MessageUniqueIdentifiers);
            this.MainActivity.State.DispatchMessages = _viewModel.MessagesStore.GetStoredMessages();

            Activity.RunOnUiThread(() => { MessagesAdapter.Init(this.MainActivity.State.DispatchMessages); });
        }

        /// <summary>
        /// Down and Move both call RecordAudioAsync, which starts only when nothing is recording,
        /// so repeated Move events add no recordings; Up hides the button and stops, which lets the
        /// pending RecordAudioAsync finish and show the play and cancel buttons.
        /// </summary>
        private async void RecBtn_Touch(object sender, View.TouchEventArgs e)
        {
            _status.Visibility = ViewStates.Visible;

            // The mask drops the pointer index bits so only the action kind is compared.
            switch (e.Event.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    _status.Text = "Se înregistrează mesajul...";
                    // The wider stroke marks the button as held; Up sets it back to 10.
                    _recBtn.StrokeWidth = 26;
                    await RecordAudioAsync();
                    break;
                case MotionEventActions.Up:
                    _recBtn.StrokeWidth = 10;
                    _recBtn.Visibility = ViewStates.Gone;
                    await _recorder.StopRecording(true);
                    break;
            }
        }

        /// <summary>
        /// Used only when the permission was missing at view creation.
        /// </summary>
        private void RecBtn_Click(object sender, EventArgs e)
        {
            var alertBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            alertBuilder
                .SetTitle("Permisiuni")
                ?.SetMessage("Puteți folosi funcționalitatea doar dacă acordați permisiunile necesare")
                ?.SetPositiveButton("PERMITEȚI", (b, args) =>
                {
                    // Request code 1 asks for the microphone; the fragment is then popped, and a
                    // reopened view checks the permission again.
                    ActivityCompat.RequestPermissions(
                        Activity,
                        new string[] { Android.Manifest.Permission.RecordAudio }, 1);
                    Activity.SupportFragmentManager.PopBackStack();
                })
                ?.SetNegativeButton("RENUNȚĂ", (c, args) => { /*no-op*/ });

            alertBuilder.Show();
        }

        /// <summary>
        /// Only the controls and the ready flag are reset; the recorded file is left to the
        /// recorder.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            ResetRecordingState();
        }


        /// <summary>
        /// The subtitle shows whether the realtime client is connected; with no activity the update
        /// is skipped.
        /// </summary>
        private void Client_OnConnectionStateChange(object sender, EventArgs e)
        {
            this.MainActivity?.RunOnUiThread(
                () => 
                { 
                    _toolbar.SetSubtitle(_viewModel.RealtimeClient.IsConnected ? Resource.String.connection_established : Resource.String.connection_closed); 
                });
        }

        private void PlayButton_Click(object sender, EventArgs e)
        {
            PlayRecordedAudio();
        }

        /// <summary>
        /// StartRecording returns a task that completes with the file path once recording stops, so
        /// awaiting both makes this method finish only after the touch Up stops the recorder.
        /// </summary>
        private async Task RecordAudioAsync()
        {
            try
            {
                if (!_recorder.IsRecording)
                {
                    // The automatic stops are switched off again before every recording.
                    _recorder.StopRecordingOnSilence = false;
                    _recorder.StopRecordingAfterTimeout = false;
                    var recordTask = await _recorder.StartRecording();
                    var audioFilePath = await recordTask;
                    // A blank path means no audio was captured: the play button stays hidden and
                    // the status says no microphone signal was found, while cancel is shown in
                    // both cases.
                    _hasRecordingReady = !string.IsNullOrWhiteSpace(audioFilePath);

                    _playBtn.Visibility = _hasRecordingReady ? ViewStates.Visible : ViewStates.Gone;
                    _cancelBtn.Visibility = ViewStates.Visible;
                    _status.Text = _hasRecordingReady ? "Înregistrare pregătită" : "Nu s-a detectat semnal audio de la microfon";
                }
            }
            catch (Exception recordingException)
            {
                // Recording failures are reported and not rethrown, so the touch handler carries
                // on.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(recordingException);
            }
        }

        private void PlayRecordedAudio()
        {
            try
            {
                var filePath = _recorder.GetAudioFilePath();
                if (filePath != null)
                {
                    // Play stays disabled and grey until Player_FinishedPlaying enables it again.
                    _playBtn.Enabled = false;
                    _playBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);
                    _player.Play(filePath);
                    _status.Text = "Se redă mesajul înregistrat...";
                }
            }
            catch (Exception playbackException)
            {
                throw playbackException;
            }
        }

        /// <summary>
        /// The record button is shown again, coloured by the permission, and the play, cancel and
        /// status controls are hidden.
        /// </summary>
        private void ResetRecordingState()
        {
            _recBtn.Visibility = ViewStates.Visible;
            _recBtn.Enabled = true;
            _recBtn.SetBackgroundResource(_isRecordingAllowed ? Android.Resource.Color.HoloRedLight : Android.Resource.Color.DarkerGray);

            _hasRecordingReady = false;
            _playBtn.Visibility = ViewStates.Gone;
            _cancelBtn.Visibility = ViewStates.Gone;
            _status.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The audio path comes from the store by message identifier; a missing file is downloaded
        /// and stored first, then played from the path looked up before the download.
        /// </summary>
        private async void PlaySpecifiedRecording(string messageId)
        {
            try
            {
                var filePath = _viewModel.MessagesStore.GetAudioFilePathForMessage(messageId);

                _playBtn.Enabled = false;
                _playBtn.SetBackgroundResource(Android.Resource.Color.DarkerGray);
                _status.Visibility = ViewStates.Visible;

                if (System.IO.File.Exists(filePath) == false)
                {
                    _status.Text = "Se descarcă mesajul...";
                    var token = await this.MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                    // A failure in the download or the playback ends as a finished playback: the
                    // play button is enabled again and the status line reset.
                    await _viewModel.MessagesStore.StoreAudioFileAsync(await this.MainActivity.BackendClient.GetDispatchMessageAudioAsync(token, messageId), messageId);
                }

                _player.Play(filePath);
                _status.Text = "Se redă mesajul...";
            }
            catch
            {
                // Any failure resets the controls as if playback had finished.
                Player_FinishedPlaying(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Play is enabled again; with a recording still ready the status goes back to showing it,
        /// otherwise the status line is cleared and hidden.
        /// </summary>
        private void Player_FinishedPlaying(object sender, EventArgs e)
        {
            _playBtn.Enabled = true;
            _playBtn.SetBackgroundResource(Android.Resource.Color.Transparent);

            if (_hasRecordingReady)
            {
                _cancelBtn.Enabled = true;
                _cancelBtn.SetBackgroundResource(Android.Resource.Color.Transparent);
                _status.Text = "Înregistrare pregătită";
            }
            else
            {
                _status.Text = string.Empty;

                _status.Visibility = ViewStates.Gone;
            }
        }

        private void StartHub()
        {
            // Without valid authorization in the view model state no realtime events are
            // subscribed.
            if (_viewModel.State?.AuthorizationDetails?.IsValid != true)
            {
                return;
            }

            // The view model keeps the first realtime client it gets, taken from the activity.
            _viewModel.RealtimeClient ??= this.MainActivity.RealtimeClient;

            // Unsubscribing first keeps repeated calls, one per refresh, from adding duplicate
            // handlers; removing a handler that was not added does nothing.
            UnregisterEvents();
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            // With no realtime client there is nothing to subscribe to.
            if (_viewModel?.RealtimeClient == null)
            {
                return;
            }

            _viewModel.RealtimeClient.OnConnectionStateChange += Client_OnConnectionStateChange;
            _viewModel.RealtimeClient.OnReceivedMessage += Client_OnDispatchMessageReceived;
            _viewModel.RealtimeClient.OnReceivedReceipts += Client_OnReceiptReceived;
        }

        private void UnregisterEvents()
        {
            // With no realtime client there is nothing to unsubscribe from.
            if (_viewModel?.RealtimeClient == null)
            {
                return;
            }

            _viewModel.RealtimeClient.OnConnectionStateChange -= Client_OnConnectionStateChange;
            _viewModel.RealtimeClient.OnReceivedMessage -= Client_OnDispatchMessageReceived;
            _viewModel.RealtimeClient.OnReceivedReceipts -= Client_OnReceiptReceived;
        }

        public async Task RefreshMessagesAsync()
        {
            // Menu items wait on this flag until the refresh completes.
            _areMessagesRefreshed = false;

            // Only an activated cab that is not deactivated syncs; otherwise just the flag is
            // cleared and set again.
            if (this.MainActivity.State?.IsActivated == true && this.MainActivity.State.IsDeactivated == false)
            {
                var state = this.MainActivity.State;
                var token = await state.AuthorizationDetails.GetAccessTokenAsync();
                // The identifier of the last incoming message is passed, or null when there is
                // none.
                var messagesToSync = await this.MainActivity.BackendClient.GetDispatchMessagesAsync(token, state.LastIncomingDispatchMessage?.Identifier);

                if (messagesToSync != null)
                {
                    // A message counts as read only once the server has it read, shown by
                    // FirstRead: by the driver for incoming ones, by dispatch for outgoing ones.
                    state.DispatchMessages = await _viewModel.MessagesStore.StoreMessagesAsync(messagesToSync.Select(m => new ChatMessage
                    {
                        Identifier = m.Id,
                        Outgoing = m.InitiatorType == CorrespondentType.Driver,
                        Author = m.InitiatorType == CorrespondentType.Driver ? state.CabIdentifier : "Dispecerat",
                        Content = m.TextContent,
                        Read = m.FirstRead != null,
                        TimeStamp = m.Inserted,
                        HasAudio = m.HasAudio,
                    }));

                    // Audio for every synced message that has it is downloaded and stored.
                    foreach (var audioMessage in messagesToSync.Where(ms => ms.HasAudio))
                    {
                        var audio = await this.MainActivity.BackendClient.GetDispatchMessageAudioAsync(token, audioMessage.Id);
                        await _viewModel.MessagesStore.StoreAudioFileAsync(audio, audioMessage.Id);
                    }
                }

                // Unread incoming messages get their audio, are marked read locally, and one
                // receipt call lists them all; with three unread and one holding audio, that is
                // one download and one receipt call with three identifiers.
                if (state.UnreadDispatchMessages > 0)
                {
                    var processable = state.DispatchMessages.Where(dm => dm.Outgoing == false && dm.Read == false).ToList();
                    foreach (var unread in processable)
                    {
                        if (unread.HasAudio)
                        {
                            var audio = await this.MainActivity.BackendClient.GetDispatchMessageAudioAsync(token, unread.Identifier);
                            await _viewModel.MessagesStore.StoreAudioFileAsync(audio, unread.Identifier);
                        }

                        unread.Read = true;
                        unread.ReadTimeStamp = DateTime.Now;
                    }

                    await this.MainActivity.BackendClient.PostReadReceiptsAsync(token, processable.Select(p => p.Identifier).ToList());
                    // The store is told to mark every incoming message read, matching the local
                    // flags set above.
                    await _viewModel.MessagesStore.MarkAllIncomingReadAsync();
                }

                // For unread outgoing messages the server is asked which dispatch has read; those
                // are marked in the store and the state list is reloaded from it.
                if (state.UnreadOutgoingDispatchMessages > 0 && this.MainActivity != null)
                {
                    var readMessageIds = await this.MainActivity.BackendClient.PostReadReceiptsQueryAsync(token, state.DispatchMessages.Where(dm => dm.Outgoing && dm.Read == false).Select(p => p.Identifier).ToList());
                    await _viewModel.MessagesStore.MarkAsReadAsync(readMessageIds);
                    state.DispatchMessages = _viewModel.MessagesStore.GetStoredMessages();
                }

                // The adapter is filled before StartHub subscribes, so realtime messages add to
                // the loaded history.
                MessagesAdapter.Init(state.DispatchMessages);
                StartHub();
            }

            _areMessagesRefreshed = true;
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // The menu is cleared before both menus are inflated, so repeated calls do not
            // duplicate items.
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.chat_menu, menu);
            menuInflater.Inflate(Resource.Menu.driver_change_menu, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            if (item.ItemId == Resource.Id.chat_refresh_history_menu_item)
            {
                // The refresh is queued on the main thread and the item is reported handled at
                // once.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () => await RefreshMessagesAsync());
                return true;
            }

            // Other items are refused until the history has loaded, with a short notice to wait.
            if (_areMessagesRefreshed == false)
            {
                // show message
                Toast.MakeText(Activity, "Așteptați să se încarce istoricul mesajelor", ToastLength.Short)?.Show();
                return false;
            }

            // Only the driver change item is handled; it pops the back stack to leave the chat.
            if (item.ItemId != Resource.Id.chat_driver_change_menu_item)
            {
                return false;
            }

            Activity.SupportFragmentManager.PopBackStack();
            return true;
        }
    }
}
