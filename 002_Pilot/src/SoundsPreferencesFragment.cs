/*
 * A preference screen for sounds, built in code. It has two order-notification sound entries and
 * two message-notification sound entries. Clicking an entry places a SetSoundFragment or
 * SetMessageSoundFragment in the fragment container, on the back stack. When that child pops back,
 * OnResume reloads each summary from MainActivity.State, so a newly saved sound name shows up. The
 * toolbar's save item clears the title and subtitle, pops this screen and reloads settings.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Evnolio.Pilot;
using Pilot.Logic;
using Pilot.Logic.Models;
namespace Pilot
{
    public class SoundsPreferencesFragment : PreferenceFragmentCompat, AndroidX.Core.View.IMenuProvider
    {
        private MainActivity _mainActivity;
        private MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);
        private Toolbar _toolbar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The menu provider is active only while the view is resumed and goes away with the
            // view.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
            _toolbar.Title = "Opțiuni";
            _toolbar.Subtitle = "Sunete";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // On a restore in a new process the screen is not rebuilt here; PreferenceScreen then
            // stays unset and OnResume skips its summaries.
            if (savedInstanceState != null)
                if (Android.OS.Process.MyPid() != int.Parse(MainActivity.SavedProcessID))
                    return;

            var context = PreferenceManager.Context;
            var screen = PreferenceManager.CreatePreferenceScreen(context);

            var category = new PreferenceCategory(context)
            {
                Title = "Sunete notificare comandă",
            };

            var prefStationSound = new Preference(context)
            {
                Enabled = true,
                Key = "soundinstation",
                Title = "Sunet în stație",
                Summary = MainActivity.State.BidRequestStationSoundName ?? ""
            };
            prefStationSound.PreferenceClick += SoundInStation_PreferenceClick;

            var prefNoStationSound = new Preference(context)
            {
                Enabled = true,
                Key = "soundnostation",
                Title = "Sunet la liber",
                Summary = MainActivity.State.BidRequestNoStationSoundName ?? ""
            };
            prefNoStationSound.PreferenceClick += SoundNoStation_PreferenceClick;

            var categoryMessages = new PreferenceCategory(context)
            {
                Title = "Sunete notificare mesaj",
            };

            var prefNewMessageSound = new Preference(context)
            {
                Enabled = true,
                Key = "soundnewmessage",
                Title = "Sunet de primire a unui mesaj nou",
                Summary = $"{MainActivity.State.NewMessageSoundResourceId}"
            };
            prefNewMessageSound.PreferenceClick += SoundNewMessage_PreferenceClick;

            var prefReminderSound = new Preference(context)
            {
                Enabled = true,
                Key = "soundreminder",
                Title = "Sunet de amintire a existenței unor mesaje necitite",
                Summary = $"{MainActivity.State.ReminderSoundResourceId}"
            };
            prefReminderSound.PreferenceClick += SoundReminder_PreferenceClick;

            // The categories are added as items of their own, not as parents. Each preference sits
            // under a category only because of the order of these calls.
            screen.AddPreference(category);
            screen.AddPreference(prefStationSound);
            screen.AddPreference(prefNoStationSound);
            screen.AddPreference(categoryMessages);
            screen.AddPreference(prefNewMessageSound);
            screen.AddPreference(prefReminderSound);

            PreferenceScreen = screen;
        }

        private void SoundNewMessage_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplayMessagesSoundsEditing(MessageNotificationType.NewMessage);
        }

        private void SoundReminder_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplayMessagesSoundsEditing(MessageNotificationType.Reminder);
        }

        private void DisplayMessagesSoundsEditing(MessageNotificationType notificationType)
        {
            FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
            // Adding to the back stack lets Back, or the child's save item, return here. That
            // resumes this fragment and refreshes the summaries.
            transaction.AddToBackStack(null);
            var fragment = new SetMessageSoundFragment(notificationType);
            // Replace removes this fragment's view while the child is shown. The preference screen
            // object is kept and is found again in OnResume.
            transaction.Replace(Resource.Id.fragmentContainer, fragment);
            transaction.Commit();
        }

        private void SoundNoStation_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplaySoundsEditing(NotificationType.NoStation);
        }

        private void SoundInStation_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplaySoundsEditing(NotificationType.Station);
        }

        private void DisplaySoundsEditing(NotificationType notificationType)
        {
            FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
            transaction.AddToBackStack(null);
            var fragment = new SetSoundFragment(notificationType);
            transaction.Replace(Resource.Id.fragmentContainer, fragment);
            transaction.Commit();
        }

        public override void OnResume()
        {
            // This is the case where OnCreatePreferences returned early, so there are no entries
            // to update.
            if (PreferenceScreen is null)
            {
                base.OnResume();
                return;
            }

            var prefStationSound = PreferenceScreen.FindPreference("soundinstation");
            // The `?? ""` keeps a sound that was never set from showing a null summary.
            prefStationSound.Summary = MainActivity.State.BidRequestStationSoundName ?? "";

            var prefNoStationSound = PreferenceScreen.FindPreference("soundnostation");
            prefNoStationSound.Summary = MainActivity.State.BidRequestNoStationSoundName ?? "";

            var prefNewMessageSound = PreferenceScreen.FindPreference("soundnewmessage");
            prefNewMessageSound.Summary = MainActivity.State.NewMessageSoundName ?? "";

            var prefReminderSound = PreferenceScreen.FindPreference("soundreminder");
            prefReminderSound.Summary = MainActivity.State.ReminderSoundName ?? "";

            base.OnResume();
        }
        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.toolbar_save, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
                return false;
            // Returns false for items other than save, so other handlers can process them.
            if (item.ItemId != Resource.Id.save) 
                return false;
            _toolbar.SetTitle(Resource.String.app_name);
            // Unlike the two child fragments, this one also clears the subtitle before going back.
            _toolbar.Subtitle = string.Empty;
            Activity.SupportFragmentManager.PopBackStack();
            MainActivity?.ReloadSettings(false);
            return true;
        }
    }
}
