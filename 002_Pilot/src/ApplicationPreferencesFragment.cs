/*
 * Builds the app's settings screen in code and keeps each choice in step with both the activity's
 * shared State object and the app's private shared preferences file. OnCreatePreferences assembles
 * the rows from the current State. Change handlers write the new value to storage and to State.
 * Click handlers either open a sub-page, by replacing the fragment container and adding a back
 * stack entry, or launch the system overlay-permission page through a result launcher registered
 * in OnCreateView. OnResume re-reads the permission and State, so summaries edited on sub-pages
 * are current on return, and the toolbar back item pops this page and asks the activity to reload
 * settings.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Preference;
using Pilot.Logic;
using System;
using System.Linq;

namespace Pilot
{
    /// <summary>
    /// Also acts as the toolbar menu provider, tied to this fragment's view lifecycle, so its back
    /// item is handled only while this page is shown and resumed.
    /// </summary>
    public class ApplicationPreferencesFragment : PreferenceFragmentCompat, IMenuProvider
    {
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private FragmentResultCallback _activityResultCallback;
        private ActivityResultLauncher _activityResultLauncher;
        public static int _requestCode;
        private MainActivity _mainActivity;
        /// <summary>
        /// Lazily casts and caches the host activity; if the host is not a MainActivity the cached
        /// value stays null and the cast is tried again on the next read.
        /// </summary>
        private MainActivity MainActivity 
        {
            get 
            {
                return _mainActivity ??= Activity as MainActivity;
            }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Registered against the view lifecycle owner at Resumed, so the menu entry is added
            // on resume and removed when the view is destroyed.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            _toolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);
            _toolbar.Title = "Opțiuni";
            _toolbar.Subtitle = "Lista de preferințe";

            // The callback holds this fragment and forwards every launcher result to
            // ResultsReceived.
            _activityResultCallback = new FragmentResultCallback(this);

            // setam callback-ul care va primi rezultatul
            _activityResultLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), _activityResultCallback);

            // The list view comes from the base class; the rows are supplied separately when
            // OnCreatePreferences assigns PreferenceScreen.
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // procesul curent este diferit de cel in care am avut salvat ultima noastra actiune 
            // in acest caz nu mai recream preferintele, ne bazam pe reconstituirea lansarii in executie
            if (savedInstanceState != null && Process.MyPid() != int.Parse(MainActivity.SavedProcessID))
            {
                // Returning early leaves PreferenceScreen unset; on a restore in a new process the
                // screen is rebuilt by the restored launch, and OnResume skips its updates until then.
                return;
            }

            var context = PreferenceManager.Context;
            // The screen is built entirely in code instead of from an XML resource, and rows show
            // only once it is assigned to PreferenceScreen at the end.
            PreferenceScreen screen = PreferenceManager.CreatePreferenceScreen(context);

            // trebuie oferita permisiunea de afisare peste alte aplicatii
            bool displayOverAppsIsDenied = Build.VERSION.SdkInt >= BuildVersionCodes.M && !Settings.CanDrawOverlays(Context);

            // informatia sa fie legata de permisiune de a afisa peste alte aplicatii
            Preference permission = new Preference(context)
            {
                Icon = (Resources.GetDrawable(Resource.Drawable.alert_circle_outline, null)),
                Key = "permission",
                Title = "Afișare peste aplicații",
                Summary = "Oferiți permisiunea de afișare peste alte aplicații"
            };
            // Clicking this row opens the system permission page; the row is added to the screen
            // only when the permission is missing.
            permission.PreferenceClick += DisplayOverAppsPermissionPreference_PreferenceClick;
            
            // One red span is applied to both warning messages built in this method.
            var redForegroundSpan = new ForegroundColorSpan(Color.Red);

            var redPermissionMessage = new SpannableString("Pentru a putea folosi funcția, trebuie să activați o permisiune specială de afișare peste alte aplicații.");
            // Index 41 is the space just before "activați", so only the tail asking to enable the
            // permission is drawn in red and the lead-in keeps the default color.
            redPermissionMessage.SetSpan(redForegroundSpan, 41, redPermissionMessage.Length(), SpanTypes.Composing);

            // acces la notificare (SwitchPreferenceCompat mai jos), enabled doar daca avem permisiunea de a afisa peste alte aplicatii
            SwitchPreferenceCompat notifications = new SwitchPreferenceCompat(context)
            {
                Enabled = !displayOverAppsIsDenied,
                Key = "notifications",
                Title = "Notifică din fundal"
            };
            // comutatorul se afiseaza neactivat, cu un mesaj explicativ
            if (displayOverAppsIsDenied)
            {
                // Only in the denied case is the switch disabled and given the red explanation;
                // OnResume enables it and clears this summary once the permission is granted.
                notifications.SummaryFormatted = redPermissionMessage;
            }
            // Toggling this switch enables or disables the position list and swaps that list's
            // summary.
            notifications.PreferenceChange += NotificationPreference_PreferenceChange;

            // acces la pagina de harta ( SwitchPreferenceCompat mai jos)
            SwitchPreferenceCompat map = new (context)
            {
                Enabled = true,
                Key = "map",
                Title = "Afișează harta",
                Checked = MainActivity.State.DisplayMap,   // luam starea curenta
            };
            map.SetDefaultValue(true);          // daca nu exista seteaza implicit pe harta = true
            // The handler saves the new value to the private preferences file and flips
            // State.DisplayMap relative to its current value.
            map.PreferenceChange += DisplayMap_PreferenceChange;

            // acces la setarea text size (Preference mai jos)
            Preference textSize = new Preference(context)
            {
                Enabled = true,
                Key = "textsize",
                Title = "Dimensiune text",
                Summary = $"{MainActivity.State.TextSize}"
            };
            // Text size, night mode and sounds rows each open their own page; their summaries are
            // refreshed in OnResume after those pages return.
            textSize.PreferenceClick += TextSize_PreferenceClick;

            // acces la setarile modului de noapte (Preference mai jos) 
            Preference nightModePreference = new(context)
            {
                Enabled = true,
                Key = "nightmode",
                Title = "Setări mod noapte",
                // daca se afla in mod noapte
                // daca NU se afla in mod noapte si NU are activat automat (sa nu fie in radar)
                // daca NU se afla in mod noapte si are activat automat
                Summary = (MainActivity.State.CurrentNightTime == true && MainActivity.State.AutoNightTime == false) ? "Mod noapte permanent" :
                          (MainActivity.State.CurrentNightTime == false && MainActivity.State.AutoNightTime == false) ? "Nu folosești modul de noapte" :
                          (MainActivity.State.CurrentNightTime == false && MainActivity.State.AutoNightTime == true) ? $"Schimbă automat pe mod noapte ({MainActivity.State.HourOfStartAutoNightTime}:00 - {MainActivity.State.HourOfEndAutoNightTime}:00)" : ""
            };
            // The summary above picks one of four texts: night time on without automatic switching
            // gives the permanent text, and both off gives the unused text. Automatic switching
            // with start hour 22 and end hour 6 gives a text ending "(22:00 - 6:00)". Any other
            // combination, such as both flags true, leaves the summary empty.
            nightModePreference.PreferenceClick += NightModePreference_PreferenceClick;

            // acces la setarile sunetelor (notificare comanda si mesaj) (Preference mai jos) 
            Preference soundsPreference = new(context)
            {
                Enabled = true,
                Key = "sounds",
                Title = "Setări sunete",
                Summary = $"Sunete notificare comandă ▪️ Sunete notificare mesaj"
            };
            soundsPreference.PreferenceClick += SoundsPreference_PreferenceClick;

            // preference list de posibile locuri unde sa apara fereastra plutitoare (ListPreference mai jos)
            ListPreference positionNotificationPreferences = new ListPreference(context);
            // This list's key, title, entries and current value are set further down, after all
            // rows have been added to the screen.
            positionNotificationPreferences.PreferenceChange += WidgetTop_PreferenceChange;

            // acces la permisiunea de a afisa peste alte aplicatii
            if (displayOverAppsIsDenied)
            {
                // Added before any other row, so the permission request appears at the top of the
                // list.
                screen.AddPreference(permission);
            }

            ListPreference overviewPreference = new(context)
            {
                Key = "stationOverviewDefaultSort",
                Title = "Situația stațiilor"
            };
            overviewPreference.DialogTitle = "Selectați modul inițial de afișare a stațiilor";
            overviewPreference.Summary = MainActivity.State.StationOverviewDefaultSort == StationOverviewSortCriteria.Distance ? "Inițial în ordinea distanței" : "Inițial alfabetic";
            // Entry values "distance" and "name" pair by position with the two display texts; the
            // change handler maps "name" to Alphabetic and anything else to Distance.
            overviewPreference.SetEntryValues(new[] { "distance", "name" });
            overviewPreference.SetEntries(new[] { "Afișare în ordinea distanței", "Afișare în ordine alfabetică" });
            // The default value mirrors the current State, so a first display selects whichever
            // sort is already active.
            overviewPreference.SetDefaultValue(MainActivity.State.StationOverviewDefaultSort == StationOverviewSortCriteria.Distance ? "distance" : "name");
            overviewPreference.PreferenceChange += StationOverviewDefaultSort_PreferenceChange;

            // adaugam comutatoarele pe ecran
            screen.AddPreference(notifications);
            // Rows appear in the order added; the position list directly follows the notifications
            // switch it depends on.
            screen.AddPreference(positionNotificationPreferences);
            screen.AddPreference(nightModePreference);
            screen.AddPreference(soundsPreference);
            screen.AddPreference(textSize);
            screen.AddPreference(map);
            screen.AddPreference(overviewPreference);

            // ne asiguram ca starile comutatoarelor sunt cele corecte
            map.Checked = MainActivity.State.DisplayMap;

            // The position list is usable only while background notifications are on, read from
            // the switch after it has been added to the screen.
            positionNotificationPreferences.Enabled = notifications.Checked;
            positionNotificationPreferences.Key = "widgetTop";
            positionNotificationPreferences.Title = "Poziția notificării în fundal";
            var entries = new string[] { "Sus", "Jos" };
            // These strings are what the change handler saves and then parses back into
            // State.WidgetTop.
            var entryValues = new string[] { "true", "false" };
            positionNotificationPreferences.SetEntries(entries);
            positionNotificationPreferences.SetEntryValues(entryValues);
            // Index 0 selects "Sus" when WidgetTop is true, and index 1 selects "Jos" otherwise.
            positionNotificationPreferences.SetValueIndex(MainActivity.State.WidgetTop ? 0 : 1);

            var redPositionMessage = new SpannableString("Pentru a putea folosi funcția, trebuie să activați funcția de notificare din fundal.");
            // Same 41-character prefix as the permission message, so the red part again starts at
            // "activați".
            redPositionMessage.SetSpan(redForegroundSpan, 41, redPositionMessage.Length(), SpanTypes.Composing);

            var positionMessage = new SpannableString($"Notificarea din fundal se afișează din partea de {(MainActivity.State.WidgetTop ? "Sus" : "Jos")}");

            // An enabled list shows which side is in use, while a disabled one shows the red
            // prompt to turn notifications on first.
            positionNotificationPreferences.SummaryFormatted = positionNotificationPreferences.Enabled ? positionMessage : redPositionMessage;

            // Assigned last, after every row is configured; OnResume and the change handlers find
            // rows on this screen by key.
            PreferenceScreen = screen;
        }

        /// <summary>
        /// Runs before the switch stores its new state, so it reads e.NewValue rather than the
        /// switch's Checked value, which is still the old state.
        /// </summary>
        private void NotificationPreference_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            // in functie de valoarea comutatorului enabled sau nu pentru comutatorul de locatie (bubleHost)
            var positionNotificationPreference = PreferenceScreen.FindPreference("widgetTop");
            // The switch delivers a boolean, so the cast yields the state about to be applied.
            positionNotificationPreference.Enabled = (bool)e.NewValue;

            var redForegroundSpan = new ForegroundColorSpan(Color.Red);

            var redPositionMessage = new SpannableString("Pentru a putea folosi funcția, trebuie să activați funcția de notificare din fundal.");
            redPositionMessage.SetSpan(redForegroundSpan, 41, redPositionMessage.Length(), SpanTypes.Composing);

            // Built from State.WidgetTop, which the position list's handler keeps current.
            var positionMessage = new SpannableString($"Notificarea din fundal se afișează din partea de {(MainActivity.State.WidgetTop ? "Sus" : "Jos")}");

            positionNotificationPreference.SummaryFormatted = positionNotificationPreference.Enabled ? positionMessage : redPositionMessage;
        }

        /// <summary>
        /// Clicking the sounds row opens the sounds page through DisplaySoundsEditing.
        /// </summary>
        private void SoundsPreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplaySoundsEditing();
        }

        /// <summary>
        /// The sub-page replaces this fragment in the shared container. The back stack entry is
        /// added first so that back navigation returns here, where OnResume refreshes the
        /// summaries.
        /// </summary>
        private void DisplaySoundsEditing()
        {
            FragmentTransaction activityPreferenceTransaction = Activity.SupportFragmentManager.BeginTransaction();
            activityPreferenceTransaction.AddToBackStack(null);

            SoundsPreferencesFragment soundsFragment = new SoundsPreferencesFragment();
            activityPreferenceTransaction.Replace(Resource.Id.fragmentContainer, soundsFragment);
            activityPreferenceTransaction.Commit();
        }

        private void NightModePreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplayNightModeEditing();
        }

        /// <summary>
        /// Same replace-and-back-stack pattern as the sounds page, here for the night mode page.
        /// </summary>
        private void DisplayNightModeEditing()
        {
            FragmentTransaction activityPreferenceTransaction = Activity.SupportFragmentManager.BeginTransaction();
            activityPreferenceTransaction.AddToBackStack(null);

            NightModePreferencesFragment nightModeFragment = new NightModePreferencesFragment();
            activityPreferenceTransaction.Replace(Resource.Id.fragmentContainer, nightModeFragment);
            activityPreferenceTransaction.Commit();
        }

        private void TextSize_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            DisplayTextSizeEditing();
        }

        /// <summary>
        /// Same pattern again for the text size page, whose value OnResume shows in the row's
        /// summary.
        /// </summary>
        private void DisplayTextSizeEditing()
        {
            FragmentTransaction activityPreferenceTransaction = Activity.SupportFragmentManager.BeginTransaction();
            activityPreferenceTransaction.AddToBackStack(null);

            SetOrderTextSizeFragment textSizeFragment = new SetOrderTextSizeFragment();
            activityPreferenceTransaction.Replace(Resource.Id.fragmentContainer, textSizeFragment);
            activityPreferenceTransaction.Commit();
        }

        /// <summary>
        /// Saves the new value as a string in the app's private preferences file under the
        /// display-map key.
        /// </summary>
        private void DisplayMap_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            // modifica afisarea hartii
            ISharedPreferences sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            editor.PutString(ApplicationStrings.ApplicationDisplayMap, e.NewValue.ToString());
            MainActivity.State.DisplayMap = !MainActivity.State.DisplayMap;
            // Commit writes synchronously, so the value is stored before the handler returns.
            editor.Commit();
        }

        /// <summary>
        /// The new value is "true" or "false" from the entry values; it is saved as that string and
        /// parsed for State, with any other text giving false.
        /// </summary>
        private void WidgetTop_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            ISharedPreferences sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            editor.PutString(ApplicationStrings.ApplicationWidgetTop, e.NewValue.ToString());
            MainActivity.State.WidgetTop = e.NewValue.ToString() == "true" ? true : false;
            editor.Commit();

            // modifica sumarul listei
            Preference positionNotificationPreferences = PreferenceScreen.FindPreference("widgetTop");
            var positionMessage = new SpannableString($"Notificarea din fundal se afișează din partea de {(MainActivity.State.WidgetTop ? "Sus" : "Jos")}");
            // The summary is rebuilt by hand because it was set as fixed formatted text and does
            // not follow the list's selection by itself.
            positionNotificationPreferences.SummaryFormatted = positionMessage;
        }

        /// <summary>
        /// Saves "distance" or "name"; State becomes Alphabetic only for "name" and Distance for
        /// anything else.
        /// </summary>
        private void StationOverviewDefaultSort_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            ISharedPreferences sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            editor.PutString(ApplicationStrings.ApplicationStationOverviewDefaultSort, e.NewValue.ToString());
            MainActivity.State.StationOverviewDefaultSort = e.NewValue.ToString() == "name" ? StationOverviewSortCriteria.Alphabetic : StationOverviewSortCriteria.Distance;
            editor.Commit();

            // modifica sumarul listei
            Preference preference = PreferenceScreen.FindPreference("stationOverviewDefaultSort");
            // Recomputed from the updated State so the row shows the new choice immediately.
            preference.Summary = MainActivity.State.StationOverviewDefaultSort == StationOverviewSortCriteria.Distance ? "Inițial în ordinea distanței" : "Inițial alfabetic";
        }

        /// <summary>
        /// Opens the system page where drawing over other apps is granted for this app, going
        /// through the launcher registered in OnCreateView.
        /// </summary>
        private void DisplayOverAppsPermissionPreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // pentru API nou
            Intent intent = new("android.settings.action.MANAGE_OVERLAY_PERMISSION", Android.Net.Uri.Parse("package:ro.lannomex.evnolio.pilot"));
            _activityResultLauncher.Launch(intent);
        }

        public override void OnResume()
        {
            // Only the base call runs in that case, because every lookup below needs the screen.
            if (PreferenceScreen is null)
            {
                base.OnResume();
                return;
            }

            // Same check as at creation; below API 23 (M) the permission counts as granted.
            bool displayOverAppsIsDenied = Build.VERSION.SdkInt >= BuildVersionCodes.M && !Settings.CanDrawOverlays(Context);

            // Once granted, the request row is dropped and the notifications switch is enabled
            // with its red explanation cleared; this branch does nothing when the permission is
            // still denied.
            if (!displayOverAppsIsDenied)
            {
                // in functie de parametrul screenOverlay, influentez optiunile ecranului
                Preference permissionPreference = PreferenceScreen.FindPreference("permission");
                // The row exists only if permission was missing when the screen was built.
                if (permissionPreference != null)
                {
                    PreferenceScreen.RemovePreference(permissionPreference);
                }

                Preference notificationPreference = PreferenceScreen.FindPreference("notifications");
                if (notificationPreference != null)
                {
                    if (!notificationPreference.Enabled)
                    {
                        notificationPreference.Enabled = true;
                    }
                }
                notificationPreference.SummaryFormatted = null;
            }

            // Same four-way summary as at creation, refreshed because the night mode page may have
            // changed State.
            Preference nightModePreference = PreferenceScreen.FindPreference("nightmode");
            nightModePreference.Summary =
                (MainActivity.State.CurrentNightTime == true && MainActivity.State.AutoNightTime == false) ? "Mod noapte permanent" :
                          (MainActivity.State.CurrentNightTime == false && MainActivity.State.AutoNightTime == false) ? "Nu folosești modul de noapte" :
                          (MainActivity.State.CurrentNightTime == false && MainActivity.State.AutoNightTime == true) ? $"Schimbă automat pe mod noapte ({MainActivity.State.HourOfStartAutoNightTime}:00 - {MainActivity.State.HourOfEndAutoNightTime}:00)" : "";

            // Refreshed for the same reason after returning from the text size page.
            Preference textSizePreference = PreferenceScreen.FindPreference("textsize");
            textSizePreference.Summary = $"{MainActivity.State.TextSize}";

            base.OnResume();
        }

        /// <summary>
        /// Receives each result of the permission page and leaves all updating to OnResume, which
        /// runs again when the user comes back from that page.
        /// </summary>
        public void ResultsReceived(int resultCode, Intent data)
        {
        }

        #region IMenuProvider

        /// <summary>
        /// Clears any existing items before inflating, so the shared menu resource is not added
        /// twice.
        /// </summary>
        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.menu, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            // Only the back item is handled; returning false leaves every other item to other
            // handlers.
            if (item.ItemId != Resource.Id.action_back)
            {
                return false;
            }

            // Replaces the title and subtitle set in OnCreateView before leaving the page.
            _toolbar.SetTitle(Resource.String.options);
            _toolbar.Subtitle = string.Empty;

            // Daca ultimul fragment este ApplicationPreferencesFragment ne intoarcem la pagina principala
            var fragment = Activity?.SupportFragmentManager?.Fragments?.Last();

            // Inchid fragmentul curent
            Activity?.SupportFragmentManager?.PopBackStackImmediate();

            // The fragment was captured before the first pop. With three entries and this page on
            // top, the first pop leaves two, which is more than one, so a second pop leaves one.
            // With two entries the first pop leaves one and nothing more is popped.
            if (Activity?.SupportFragmentManager?.BackStackEntryCount > 1 && fragment is ApplicationPreferencesFragment)
            {
                // Inchid fragmentul anterior
                Activity?.SupportFragmentManager?.PopBackStackImmediate();
            }

            // Called whether or not a second pop happened, so the activity re-applies any settings
            // changed here.
            MainActivity?.ReloadSettings(true);

            return true;
        }

        #endregion

    }

    /// <summary>
    /// Adapts the AndroidX result callback to the fragment, deriving from Java.Lang.Object so it
    /// can be handed to the Java side.
    /// </summary>
    class FragmentResultCallback : Java.Lang.Object, IActivityResultCallback
    {
        private ApplicationPreferencesFragment _fragment;

        public FragmentResultCallback(ApplicationPreferencesFragment fragment)
        {
            _fragment = fragment;
        }

        public void OnActivityResult(Java.Lang.Object result)
        {
            // The StartActivityForResult contract delivers an ActivityResult, whose code and data
            // are forwarded unchanged.
            var activityResult = result as ActivityResult;
            _fragment.ResultsReceived(activityResult.ResultCode, activityResult.Data);
        }
    }

}
