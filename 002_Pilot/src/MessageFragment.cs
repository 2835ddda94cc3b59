/*
 * Shows one dispatch announcement set through SavedMessage, marks it read and, when it carries
 * audio, downloads and plays that audio. SavedMessage must be set before the fragment starts.
 * OnCreateView fills the views from it. OnStart marks matching announcements in the activity state
 * as read and sends one read receipt. The play button drives PlaySpecifiedRecording, whose status
 * line is cleared again by Player_FinishedPlaying or by any failure. With SavedMessage null the
 * view stays empty and OnStart pops the fragment off the back stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Google.Android.Material.ImageView;
using Microsoft.AppCenter.Crashes;
using Plugin.AudioRecorder;
using Pilot.Logic.Models;
using Pilot.Services;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot;

public class MessageFragment : Fragment, IMenuProvider
{
    /// <summary>
    /// This is the activity-wide toolbar, not part of this fragment's layout. Its title is
    /// overwritten here and restored to the app name on back.
    /// </summary>
    private Toolbar _toolbar;
    private TextView _status;
    private DispatchAnouncementsStore _anouncementsStore;
    private MainActivity _mainActivity;
    private AudioPlayer _player;

    /// <summary>
    /// Resolved on first use and then cached. It is null when the host activity is not a
    /// MainActivity.
    /// </summary>
    private MainActivity MainActivity => _mainActivity ??= Activity as MainActivity;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
        View view = inflater.Inflate(Resource.Layout.message, container, false);
        _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
        _status = view.FindViewById<TextView>(Resource.Id.status);
        _toolbar.Title = "Anunț";
        _anouncementsStore = new DispatchAnouncementsStore();

        TextView labelLabelTextView = view.FindViewById<TextView>(Resource.Id.messageLabelLabel);
        TextView labelTextView = view.FindViewById<TextView>(Resource.Id.messageLabelTextView);
        ShapeableImageView playButton = view.FindViewById<ShapeableImageView>(Resource.Id.playButton);

        // With nothing to show, the empty view is returned and OnStart then leaves the screen, so
        // _player stays unset.
        if (SavedMessage == null)
            return view;

        playButton.Visibility = SavedMessage.HasAudio ? ViewStates.Visible : ViewStates.Gone;

        if (SavedMessage.HasAudio)
        {
            // SavedMessage is read when the button is tapped, not when the handler is attached.
            playButton.Click += (sender, _) => OnPlayButtonClick(this, SavedMessage.Code);
        }

        labelLabelTextView.Text = "Dispecerat";
        labelTextView.Text = SavedMessage.Text;
        _player = new AudioPlayer();
        _player.FinishedPlaying += Player_FinishedPlaying;
        return view;
    }

    public SavedMessage SavedMessage { get; set; }

    public override async void OnStart()
    {
        base.OnStart();
        if (SavedMessage == null)
        {
            Activity.SupportFragmentManager.PopBackStack();
        }
        else
        {
            // Every state entry with the same code is matched, so duplicate copies of one
            // announcement are marked together. This is null when State is null.
            IEnumerable<SavedMessage> savedMessages = MainActivity.State?.DispatchAnouncements.Where(da => da.Code == SavedMessage.Code);
            bool readReceiptSent = false;
            if (savedMessages != null && savedMessages.Count() > 0)
            {
                foreach (var savedMessage in savedMessages)
                {
                    if (savedMessage.Read)
                        continue;
                    // Flags are set before any network call, so the item counts as read locally
                    // even if the receipt fails.
                    savedMessage.Read = true;
                    savedMessage.ReadTimeStamp = DateTime.Now;
                    // Every unread match gets its own Read flag and timestamp, but only the first
                    // one stores the read mark and posts a receipt. For example, three unread
                    // copies give three flag updates and one request.
                    if (readReceiptSent)
                        continue;
                    _anouncementsStore.MarkAnnouncementAsRead(SavedMessage.Code);
                    try
                    {
                        string accessToken = await MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                        await MainActivity.BackendClient.PostReadReceiptsAsync(accessToken, new List<string> { SavedMessage.Code });
                    }
                    catch (Exception ex)
                    {
                        // A failed token fetch or post is reported to App Center and not retried.
                        // readReceiptSent is still set, so the other copies make no further
                        // attempt.
                        Crashes.TrackError(ex);
                    }
                    readReceiptSent = true;
                }
            }
        }
    }

    private void OnPlayButtonClick(object sender, string messageId)
    {
        PlaySpecifiedRecording(messageId);
    }

    private async void PlaySpecifiedRecording(string messageId)
    {
        try
        {
            // This path is played after any download, so playback relies on StoreAudioFileAsync
            // saving under the path returned here for the same id.
            string recordingFilePath = _anouncementsStore.GetAudioFilePathForMessage(messageId);
            _status.Visibility = ViewStates.Visible;
            // The audio is fetched only when no local file exists, so later taps reuse it.
            if (!File.Exists(recordingFilePath))
            {
                _status.Text = "Se descarcă mesajul...";
                string accessToken = await MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                byte[] audioData = await MainActivity.BackendClient.GetDispatchMessageAudioAsync(accessToken, messageId);
                await _anouncementsStore.StoreAudioFileAsync(audioData, messageId);
            }

            _player.Play(recordingFilePath);
            _status.Text = "Se redă mesajul...";
        }
        catch
        {
            // Any failure in lookup, download, storage or playback only hides the status line.
            _status.Text = string.Empty;
            _status.Visibility = ViewStates.Gone;
        }
    }

    private void Player_FinishedPlaying(object sender, EventArgs e)
    {
        _status.Text = string.Empty;
        _status.Visibility = ViewStates.Gone;
    }

    public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
    {
        if (menu != null)
            menu.Clear();
        menuInflater.Inflate(Resource.Menu.activation_menu, menu);
    }

    public bool OnMenuItemSelected(IMenuItem item)
    {
        if (Activity == null)
            return false;
        if (item.ItemId != Resource.Id.menu_action_back)
            return false;
        // Only the back item is handled. The shared toolbar title is restored before popping,
        // because this fragment overwrote it.
        _toolbar.SetTitle(Resource.String.app_name);
        Activity.SupportFragmentManager.PopBackStack();
        return true;
    }
}
