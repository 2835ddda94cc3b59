/*
 * Builds an Android settings screen with three mutually exclusive night-mode switches and an entry
 * that opens an hour-interval editor. OnCreateView registers the save menu and titles the
 * activity's shared toolbar, and OnCreatePreferences builds the screen from MainActivity.State.
 * Each switch's change handler writes one or two flags to the app's private shared preferences,
 * updates State, and enables or disables the other entries. _allOptionsAreUnchecked is recomputed
 * on every change and gates the save action, which restores the toolbar, pops the back stack and
 * asks MainActivity to reload settings.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Lifecycle;
using AndroidX.Preference;

using Xamarin.Essentials;
using Pilot.Logic;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot
{
    public class NightModePreferencesFragment : PreferenceFragmentCompat, IMenuProvider
    {
        private Toolbar _toolbar;
        /// <summary>
        /// True when no switch is checked; while true all three switches are enabled so the user
        /// can pick one, and OnMenuItemSelected refuses to save.
        /// </summary>
        private bool _allOptionsAreUnchecked;

        MainActivity _mainActivity;
        /// <summary>
        /// Lazily caches the host activity cast; it is null if the host is not a MainActivity, and
        /// any State access then throws.
        /// </summary>
        MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The save menu is bound to the view lifecycle and shown only while the fragment is
            // resumed.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
            _toolbar.Title = "Opțiuni";
            _toolbar.Subtitle = "Mod de noapte";
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // On recreation from saved state in a process whose ID differs from
            // MainActivity.SavedProcessID, the screen is not built and PreferenceScreen stays
            // null, which OnResume checks; int.Parse throws if the saved ID is not numeric.
            if (savedInstanceState != null && Process.MyPid() != int.Parse(MainActivity.SavedProcessID))
                return;
            var context = PreferenceManager.Context;
            var screen = PreferenceManager.CreatePreferenceScreen(context);

            var permanentNightMode = new SwitchPreferenceCompat(context)
            {
                Enabled = true,
                Key = "permanentNightMode",
                Title = "Menține mod noapte permanent"
            };
            permanentNightMode.SetDefaultValue(false);
            permanentNightMode.PreferenceChange += PermanentNightMode_PreferenceChange;

            var autoNightTime = new SwitchPreferenceCompat(context)
            {
                Enabled = true,
                Key = "autoNightTime",
                Title = "Schimbă automat pe mod noapte"
            };
            autoNightTime.SetDefaultValue(true);
            autoNightTime.PreferenceChange += AutoNightTime_PreferenceChange;

            var doNotUseNightMode = new SwitchPreferenceCompat(context)
            {
                Enabled = true,
                Key = "doNotUseNightMode",
                Title = "Nu folosi modul de noapte"
            };
            doNotUseNightMode.SetDefaultValue(false);
            doNotUseNightMode.PreferenceChange += DoNotUseNightMode_PreferenceChange;

            // Insertion order is display order: permanent, do-not-use, auto, then the interval
            // entry appended below.
            screen.AddPreference(permanentNightMode);
            screen.AddPreference(doNotUseNightMode);
            screen.AddPreference(autoNightTime);


            // Checked states come from two flags: CurrentNightTime=true with AutoNightTime=false
            // checks only permanent, while both true matches none of the three, leaving every
            // switch unchecked.
            permanentNightMode.Checked = MainActivity.State.CurrentNightTime && !MainActivity.State.AutoNightTime;
            doNotUseNightMode.Checked = !MainActivity.State.CurrentNightTime && !MainActivity.State.AutoNightTime;
            autoNightTime.Checked = !MainActivity.State.CurrentNightTime && MainActivity.State.AutoNightTime;
            _allOptionsAreUnchecked = !permanentNightMode.Checked && !doNotUseNightMode.Checked && !autoNightTime.Checked;

            // Only the checked switch stays enabled, so the user must uncheck it before choosing
            // another; with none checked, all are enabled.
            permanentNightMode.Enabled = permanentNightMode.Checked || _allOptionsAreUnchecked;
            doNotUseNightMode.Enabled = doNotUseNightMode.Checked || _allOptionsAreUnchecked;
            autoNightTime.Enabled = autoNightTime.Checked || _allOptionsAreUnchecked;


            // Editable only while auto is checked; the summary is built as start and end hours,
            // e.g. 20 and 6 give "20:00 - 6:00".
            var editNightModeInterval = new Preference(context)
            {
                Enabled = autoNightTime.Checked,
                Key = "nightModeInterval",
                Title = "Interval orar mod noapte",
                Summary = $"{MainActivity.State.HourOfStartAutoNightTime}:00 - {MainActivity.State.HourOfEndAutoNightTime}:00"
            };

            editNightModeInterval.PreferenceClick += NightModeInterval_PreferenceClick;
            screen.AddPreference(editNightModeInterval);
            PreferenceScreen = screen;
        }

        private void NightModeInterval_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplayNightModeEditing();
        }

        void DisplayNightModeEditing()
        {
            // Replaces this fragment in fragmentContainer and adds the transaction to the back
            // stack, so Back returns here and OnResume refreshes the summary.
            var transaction = Activity.SupportFragmentManager.BeginTransaction();
            transaction.AddToBackStack(null);
            var fragment = new SetNightModeIntervalFragment();
            transaction.Replace(Resource.Id.fragmentContainer, fragment);
            transaction.Commit();
        }

        private void PermanentNightMode_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            // Checking permanent stores current=True and auto=False, and unchecking stores the
            // reverse, keeping State in step with the stored flags.
            editor.PutString(ApplicationStrings.ApplicationCurrentNightTime, e.NewValue.ToString());
            editor.PutString(ApplicationStrings.ApplicationAutoNightTime, (!(bool)e.NewValue).ToString());
            MainActivity.State.CurrentNightTime = (bool)e.NewValue;
            MainActivity.State.AutoNightTime = !(bool)e.NewValue;
            editor.Commit();
            var doNotUseNightModePref = PreferenceScreen.FindPreference("doNotUseNightMode") as SwitchPreferenceCompat;
            var autoNightTimePref = PreferenceScreen.FindPreference("autoNightTime") as SwitchPreferenceCompat;
            var nightModeIntervalPref = PreferenceScreen.FindPreference("nightModeInterval");

            // Checking disables the other two switches and unchecking re-enables them; because
            // they were disabled while this was checked, unchecking normally leaves nothing
            // checked and save blocked.
            doNotUseNightModePref.Enabled = !(bool)e.NewValue;
            autoNightTimePref.Enabled = !(bool)e.NewValue;
            // The change event is raised before a switch's Checked updates, and this handler never
            // touches auto, so its current state is read.
            nightModeIntervalPref.Enabled = autoNightTimePref.Checked;
            _allOptionsAreUnchecked = !(bool)e.NewValue && !doNotUseNightModePref.Checked && !autoNightTimePref.Checked;
        }

        private void DoNotUseNightMode_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            // Either way, current night time becomes false, and auto is stored as the inverse of
            // the new value, so unchecking stores auto=True while the auto switch stays unchecked.
            editor.PutString(ApplicationStrings.ApplicationCurrentNightTime, "false");
            editor.PutString(ApplicationStrings.ApplicationAutoNightTime, (!(bool)e.NewValue).ToString());
            MainActivity.State.CurrentNightTime = false;
            MainActivity.State.AutoNightTime = !(bool)e.NewValue;
            editor.Commit();
            var permanentNightModePref = PreferenceScreen.FindPreference("permanentNightMode") as SwitchPreferenceCompat;
            var autoNightTimePref = PreferenceScreen.FindPreference("autoNightTime") as SwitchPreferenceCompat;
            var nightModeIntervalPref = PreferenceScreen.FindPreference("nightModeInterval");

            permanentNightModePref.Enabled = !(bool)e.NewValue;
            autoNightTimePref.Enabled = !(bool)e.NewValue;
            nightModeIntervalPref.Enabled = autoNightTimePref.Checked;
            _allOptionsAreUnchecked = !(bool)e.NewValue && !permanentNightModePref.Checked && !autoNightTimePref.Checked;
        }

        private void AutoNightTime_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            // Only the auto flag changes; CurrentNightTime keeps its stored value.
            editor.PutString(ApplicationStrings.ApplicationAutoNightTime, e.NewValue.ToString());
            MainActivity.State.AutoNightTime = (bool)e.NewValue;
            editor.Commit();
            var permanentNightMode = PreferenceScreen.FindPreference("permanentNightMode") as SwitchPreferenceCompat;
            var doNotUseNightMode = PreferenceScreen.FindPreference("doNotUseNightMode") as SwitchPreferenceCompat;
            var editNightModeInterval = PreferenceScreen.FindPreference("nightModeInterval");

            permanentNightMode.Enabled = !(bool)e.NewValue;
            doNotUseNightMode.Enabled = !(bool)e.NewValue;
            // Uses the new value directly because the auto switch's own Checked still holds the
            // old value during this event.
            editNightModeInterval.Enabled = (bool)e.NewValue;
            _allOptionsAreUnchecked = !(bool)e.NewValue && !permanentNightMode.Checked && !doNotUseNightMode.Checked;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Null when OnCreatePreferences returned early after a process restart.
            if (PreferenceScreen is null)
                return;
            var editNightModeInterval = PreferenceScreen.FindPreference("nightModeInterval");
            // Refreshes the interval text after returning from the interval editor, which may have
            // changed the hours in State.
            editNightModeInterval.Summary = $"{MainActivity.State.HourOfStartAutoNightTime}:00 - {MainActivity.State.HourOfEndAutoNightTime}:00";
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // The whole menu is cleared before inflating so only the save item shows.
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.top_save_menu, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
                return false;
            if (item.ItemId != Resource.Id.top_save_menu)
                return false;
            // Saving with no option chosen shows a toast and returns false, leaving the screen
            // open.
            if (_allOptionsAreUnchecked)
            {
                Toast.MakeText(Activity, "Alegeți o opțiune din cele existente", ToastLength.Long)?.Show();
                return false;
            }
            else
            {
                // Restores the settings title and clears the subtitle before popping back, then
                // reloads settings in MainActivity if the host is one.
                _toolbar.SetTitle(Resource.String.settings);
                _toolbar.Subtitle = string.Empty;
                Activity.SupportFragmentManager.PopBackStack();
                MainActivity?.ReloadSettings(false);
                return true;
            }
        }
    }
}
