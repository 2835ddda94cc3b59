/*
 * A settings fragment for choosing the sound of one message notification type, either a new
 * message or a reminder. The type is passed in through the arguments bundle. The screen fills a
 * spinner with sound names and preselects the name saved in shared preferences. Preview plays the
 * chosen sound once through a MediaPlayer. Save writes the name to preferences and copies both the
 * name and its resource ID into MainActivity.State. The toolbar's save item then pops this
 * fragment and asks MainActivity to reload its settings.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Evnolio.Pilot;
using Google.Android.Material.Slider;
using Pilot.Logic;
using Pilot.Logic.Models;
using Pilot.Services;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
namespace Pilot
{
    public class SetMessageSoundFragment : AndroidX.Fragment.App.Fragment, AndroidX.Core.View.IMenuProvider
    {
        /// <summary>
        /// The type is read from the arguments bundle on every access. Only the constructor that
        /// takes a type puts it there.
        /// </summary>
        private MessageNotificationType _messageNotificationType => (MessageNotificationType)Arguments.GetInt(nameof(MessageNotificationType));
        private MainActivity _mainActivity;
        /// <summary>
        /// The activity is cast once and then cached. It is null when the host is not a
        /// MainActivity.
        /// </summary>
        private MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);
        private Toolbar _toolbar;
        private Button _previewButton;
        private Button _saveButton;
        private Spinner _soundsSpinner;

        public SetMessageSoundFragment()
        { }
        public SetMessageSoundFragment(MessageNotificationType messageNotificationType)
        {
            // Kept in the arguments, which the framework restores when it recreates the fragment.
            Arguments = new Bundle();
            Arguments.PutInt(nameof(MessageNotificationType), (int)messageNotificationType);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The menu provider is tied to the view's lifecycle and is active only while it is
            // resumed. It goes away with the view, so it is not added twice.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.SetMessageSoundFilestreamLayout, container, false);

            // The toolbar belongs to the activity and not to this view. The title and subtitle set
            // here stay after leaving, until OnMenuItemSelected puts the app name back.
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
            _soundsSpinner = view.FindViewById<Spinner>(Resource.Id.spinnerSetMessageSound);
            _previewButton = view.FindViewById<Button>(Resource.Id.previewSetMessageSoundButton);
            _saveButton = view.FindViewById<Button>(Resource.Id.saveSetMessageSoundButton);
            _toolbar.Title = "Setări";
            _toolbar.Subtitle = GetTranslation(_messageNotificationType);
            _previewButton.Click += PreviewButtonOnClick;
            _saveButton.Click += SaveButtonOnClick;
            // Each type's list offers the other type's sound beside "normal", which already plays
            // its own; the stored name must match an entry of the list for its own type.
            var values = _messageNotificationType != MessageNotificationType.NewMessage
                ? new List<string>()
                    { "normal",  "chat_message", "chat_message_2", "notification" }
                : new List<string>()
                    { "normal", "chat_reminder", "chat_message_2", "notification" };
            var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, values);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _soundsSpinner.Adapter = adapter;

            // This is the same private preferences file and key that SaveButtonOnClick writes.
            ISharedPreferences shared = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            // Example: when nothing has been saved, the default "normal" selects index 0. A saved
            // "notification" selects index 3.
            var soundName = shared.GetString(GetSoundPreferenceKey(_messageNotificationType), "normal");
            _soundsSpinner.SetSelection(values.IndexOf(soundName), true);

            return view;
        }

        void PreviewButtonOnClick(object sender, EventArgs e)
        {
            string selectedFromList = _soundsSpinner.SelectedItem.ToString();
            // The resource ID is resolved from the fragment's type together with the selected
            // name.
            var soundResourceId = MessageNotificationSoundHelpers.GetSoundResourceId(_messageNotificationType, selectedFromList);
            // The player is released once the sound has played to its end.
            var notificationPlayer = MediaPlayer.Create(Activity, soundResourceId);
            // Each click creates and starts its own player, so quick repeated clicks can play
            // sounds that overlap. Every player is released when it completes.
            notificationPlayer.Completion += (_, _) => notificationPlayer.Release();
            notificationPlayer.Start();
        }

        void SaveButtonOnClick(object sender, EventArgs e)
        {
            ISharedPreferences sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedPreferences.Edit();
            editor.PutString(GetSoundPreferenceKey(_messageNotificationType), _soundsSpinner.SelectedItem.ToString());
            // Commit writes to preferences synchronously, before the in-memory state is updated
            // below.
            editor.Commit();

            // Only NewMessage and Reminder update state; any other type was already rejected by
            // GetSoundPreferenceKey throwing.
            if (_messageNotificationType == MessageNotificationType.NewMessage)
            {
                // The resource ID and the display name are both taken from the same selected
                // spinner item, which keeps the two in step.
                MainActivity.State.NewMessageSoundResourceId = MessageNotificationSoundHelpers.GetSoundResourceId(MessageNotificationType.NewMessage, _soundsSpinner.SelectedItem.ToString());
                MainActivity.State.NewMessageSoundName = _soundsSpinner.SelectedItem.ToString();
            }
            else if (_messageNotificationType == MessageNotificationType.Reminder)
            {
                MainActivity.State.ReminderSoundResourceId = MessageNotificationSoundHelpers.GetSoundResourceId(MessageNotificationType.Reminder, _soundsSpinner.SelectedItem.ToString());
                MainActivity.State.ReminderSoundName = _soundsSpinner.SelectedItem.ToString();
            }

            Toast.MakeText(Activity, $"S-a salvat sunetul {_soundsSpinner.SelectedItem} pentru {GetTranslationSave(_messageNotificationType)}", ToastLength.Long).Show();
        }

        /// <summary>
        /// This is called both in OnCreateView and on save. A type other than NewMessage or
        /// Reminder therefore throws when the view is created, before Save can be reached.
        /// </summary>
        private string GetSoundPreferenceKey(MessageNotificationType notificationType)
        {
            switch (notificationType)
            { 
                case MessageNotificationType.NewMessage:
                    return ApplicationStrings.ApplicationNewMessageSound;

                case MessageNotificationType.Reminder:
                    return ApplicationStrings.ApplicationReminderSound;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the toolbar subtitle for each type.
        /// </summary>
        private string GetTranslation(MessageNotificationType notificationType)
        {
            switch (notificationType)
            {
                case MessageNotificationType.NewMessage:
                    return "Sunet de primire a unui mesaj nou";

                case MessageNotificationType.Reminder:
                    return "Sunet de amintire a existenței unor mesaje necitite";

                default:
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }
        /// <summary>
        /// Returns the phrase used inside the save confirmation toast.
        /// </summary>
        private string GetTranslationSave(MessageNotificationType notificationType)
        {
            switch (notificationType)
            {
                case MessageNotificationType.NewMessage:
                    return "sunetul de primire a unui mesaj nou";

                case MessageNotificationType.Reminder:
                    return "sunetul de amintire a existenței unor mesaje necitite";

                default:
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // The menu is cleared first, so that the toolbar shows only the save item from this
            // menu.
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.toolbar_save, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            // Activity is null once the fragment is detached, and then the item is left unhandled.
            if (Activity == null)
                return false;
            // Returning false for any other item lets other providers or the activity handle it.
            if (item.ItemId != Resource.Id.save) 
                return false;
            // Only the title is put back here; the subtitle set in OnCreateView is left as it is.
            _toolbar.SetTitle(Resource.String.app_name);
            Activity.SupportFragmentManager.PopBackStack();
            // ReloadSettings runs after the pop has been requested. If the activity is not a
            // MainActivity, it is skipped.
            MainActivity?.ReloadSettings(false);
            return true;
        }
    }
}
