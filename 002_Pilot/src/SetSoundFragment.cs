/*
 * Lets the user pick, preview and save the notification sound for one notification type, which is
 * passed in through the fragment arguments as an int. OnCreateView fills a spinner with a fixed
 * list of sound names and selects the one stored in the app's private shared preferences, or
 * "normal" if none is stored. The preview button plays the chosen sound once through a MediaPlayer
 * that is released after it finishes. The save button writes the choice to preferences and copies
 * its resource id and name into MainActivity.State for the matching type. The close menu item pops
 * the fragment off the back stack and asks MainActivity to reload its settings.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;
using Lifecycle = AndroidX.Lifecycle.Lifecycle;
using Pilot.Logic;
using AndroidX.Core.View;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot
{
    public class SetSoundFragment : Fragment, IMenuProvider
    {
        /// <summary>
        /// Read from Arguments on every access instead of being kept in a field, so the value is
        /// still there after the framework recreates the fragment through the parameterless
        /// constructor.
        /// </summary>
        private NotificationType _notificationType => (NotificationType)Arguments.GetInt(nameof(NotificationType));
        
        private Toolbar _toolbar;
        private Button _previewButton;
        private Button _saveButton;
        private Spinner _soundsSpinner;
        private MainActivity _mainActivity;

        /// <summary>
        /// Resolved from Activity on first use and then cached. A null result is not cached, so
        /// `??` tries the lookup again on the next access.
        /// </summary>
        private MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);

        /// <summary>
        /// Parameterless constructor lets the framework recreate the fragment; the NotificationType
        /// comes back with the arguments it restores.
        /// </summary>
        public SetSoundFragment()
        {
        }

        public SetSoundFragment(NotificationType notificationType)
        {
            // The key is the enum's type name, and the getter above reads that same key, so the
            // two must stay in step.
            Arguments = new Bundle();
            Arguments.PutInt(nameof(NotificationType), (int)notificationType);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Tying the provider to ViewLifecycleOwner removes it when the view is destroyed, and
            // Resumed limits the menu to the time this fragment is resumed.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.setsound_view_pager, container, false);

            // The toolbar is looked up on the activity, not in the inflated view, so the title and
            // subtitle set here stay on the shared toolbar after this fragment leaves.
            // OnMenuItemSelected resets the title on close.
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);

            _soundsSpinner = view.FindViewById<Spinner>(Resource.Id.sound_spinner);

            _previewButton = view.FindViewById<Button>(Resource.Id.previewSoundButton);
            _saveButton = view.FindViewById<Button>(Resource.Id.saveSoundButton);

            _toolbar.Title = "Setări";
            _toolbar.Subtitle = GetTranslation(_notificationType);

            _previewButton.Click += PreviewButtonOnClick;
            _saveButton.Click += SaveButtonOnClick;

            // Each entry serves as both the stored preference value and the sound name passed to
            // NotificationSoundHelpers, so renaming an entry changes which stored choices it
            // matches.
            var items = new List<string>
            {
                "normal",
                "bells",
                "car_alarm",
                "car_alarm1",
                "digital",
                "doorbell",
                "organ",
                "organ2",
                "organ3",
                "organ4",
                "police",
                "power",
                "radio",
                "techno",
                "trumpet",
                "warning",
                "whistle",
                "whistle2"

            };

            var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, items);

            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            _soundsSpinner.Adapter = adapter;

            var sharedPref = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            // GetSoundPreferenceKey gives each type its own key, so Station and NoStation keep
            // separate choices. A type with nothing stored shows "normal".
            var currentSound = sharedPref.GetString(GetSoundPreferenceKey(_notificationType), "normal");

            // Maps the stored string back to its list position. For example, a stored "bells"
            // gives index 1.
            _soundsSpinner.SetSelection(items.IndexOf(currentSound), true);

            return view;
        }

        private void PreviewButtonOnClick(object sender, EventArgs e)
        {
            // Uses the spinner's current selection, which may not be saved yet, so previewing
            // never changes the stored preference.
            var soundName = _soundsSpinner.SelectedItem.ToString();

            // The player is released once the sound has played to its end.
            var player = MediaPlayer.Create(Activity, NotificationSoundHelpers.GetSoundResourceId(_notificationType, soundName,
                       MainActivity.State.Tenant));
            player.Completion += (_, _) => player.Release();
            player.Start();
        }

        private void SaveButtonOnClick(object sender, EventArgs eventArgs)
        {
            var sharedPref = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);

            var editor = sharedPref.Edit();

            editor.PutString(GetSoundPreferenceKey(_notificationType), _soundsSpinner.SelectedItem.ToString());

            // Commit writes synchronously, so the preference is stored before the shared state and
            // the toast below are updated.
            editor.Commit();

            // Only the fields for the matching type change, and the other type's sound in
            // MainActivity.State is left as it is. For example, saving "bells" for Station sets
            // BidRequestStationSoundName to "bells" and looks up the resource id for the current
            // tenant.
            if (_notificationType == NotificationType.Station)
            {
                MainActivity.State.BidRequestStationSoundResourceId = NotificationSoundHelpers.GetSoundResourceId(NotificationType.Station, _soundsSpinner.SelectedItem.ToString(), MainActivity.State.Tenant);
                MainActivity.State.BidRequestStationSoundName = _soundsSpinner.SelectedItem.ToString();
            }

            if (_notificationType == NotificationType.NoStation)
            {
                MainActivity.State.BidRequestNoStationSoundResourceId = NotificationSoundHelpers.GetSoundResourceId(NotificationType.NoStation, _soundsSpinner.SelectedItem.ToString(), MainActivity.State.Tenant);
                MainActivity.State.BidRequestNoStationSoundName = _soundsSpinner.SelectedItem.ToString();
            }

            Toast.MakeText(Activity, $"S-a salvat sunetul {_soundsSpinner.SelectedItem} pentru {GetTranslationSave(_notificationType)}", ToastLength.Long).Show();
        }

        /// <summary>
        /// Throws for any type other than Station or NoStation. OnCreateView calls it while
        /// building the view, so such a type stops the view from being created.
        /// </summary>
        private string GetSoundPreferenceKey(NotificationType notificationType)
        {
            switch (notificationType)
            {
                case NotificationType.Station:
                    return ApplicationStrings.ApplicationStationSound;
                case NotificationType.NoStation:
                    return ApplicationStrings.ApplicationNoStationSound;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Supplies the toolbar subtitle and covers the same two cases as GetSoundPreferenceKey.
        /// </summary>
        private string GetTranslation(NotificationType notificationType)
        {
            switch (notificationType)
            {
                case NotificationType.Station:
                    return "Sunet de comandă în stație";
                case NotificationType.NoStation:
                    return "Sunet de comandă la liber";
                default:
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }

        /// <summary>
        /// Supplies the phrase that names the type in the save confirmation toast.
        /// </summary>
        private string GetTranslationSave(NotificationType notificationType)
        {
            switch (notificationType)
            {
                case NotificationType.Station:
                    return "sunetul în stație";
                case NotificationType.NoStation:
                    return "sunetul la liber";
                default:
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // Removes any items already in the menu, so only the navigation menu inflated next is
            // shown.
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.navigation, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            var activity = Activity;
            if (activity == null) return false;

            // Returns false for any other item so the activity or other menu providers can handle
            // it.
            if (item.ItemId != Resource.Id.action_close_settings) return false;

            _toolbar.SetTitle(Resource.String.app_name);

            activity.SupportFragmentManager.PopBackStack();

            // Lets MainActivity pick up the preferences and state that were saved here.
            MainActivity?.ReloadSettings(); 

            return true;
        }
    }
}
