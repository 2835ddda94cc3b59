/*
 * A settings fragment for the hours of automatic night mode, set with a two-thumb range slider.
 * The lower thumb holds the end hour and the upper thumb holds the start hour. Save writes both
 * hours to shared preferences as strings, copies them into MainActivity.State and shows them in a
 * toast. The toolbar's save item pops the fragment and reloads settings in MainActivity.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Evnolio.Pilot;
using Google.Android.Material.Slider;
using Java.Lang;
using Pilot.Logic;
using Pilot.Logic.Models;
using Pilot.Services;
using Exception = System.Exception;
using Process = Android.OS.Process;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot
{
    public class SetNightModeIntervalFragment : AndroidX.Fragment.App.Fragment, AndroidX.Core.View.IMenuProvider
    {
        private MainActivity _mainActivity;
        private MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);

        private Toolbar _toolbar;
        private Button _saveButton;
        private RangeSlider _rangeSlider;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The menu provider is active only while the view is resumed and goes away with the
            // view.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.SetNightModeIntervalLayout, container, false);

            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
            _saveButton = view.FindViewById<Button>(Resource.Id.saveButton);
            _rangeSlider = view.FindViewById<RangeSlider>(Resource.Id.progressbar);
            _toolbar.Title = "Setări";
            _toolbar.Subtitle = "Interval orar mod noapte";
            _saveButton.Click += SaveButtonOnClick;
            // Example: with a start hour of 22 and an end hour of 6, the thumbs are set to 6 and
            // 22.
            _rangeSlider.SetValues(new Float(MainActivity.State.HourOfEndAutoNightTime), new Float(MainActivity.State.HourOfStartAutoNightTime));
            return view;
        }

        private void SaveButtonOnClick(object sender, EventArgs e)
        {
            ISharedPreferences sharedPreferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedPreferences.Edit();
            // Convert.ToInt16 rounds a float to the nearest whole number, so a thumb resting
            // between steps is saved as a whole hour. The preference stores that hour as text.
            editor.PutString(ApplicationStrings.ApplicationHourOfStartAutoNightTime, Convert.ToInt16(_rangeSlider.Values[1]).ToString());
            editor.PutString(ApplicationStrings.ApplicationHourOfEndAutoNightTime, Convert.ToInt16(_rangeSlider.Values[0]).ToString());
            editor.Commit();
            // The state is set after the commit, and the toast reads the values back from the
            // state. With the example above, the toast shows "22:00 - 6:00".
            MainActivity.State.HourOfStartAutoNightTime = Convert.ToInt16(_rangeSlider.Values[1]);
            MainActivity.State.HourOfEndAutoNightTime = Convert.ToInt16(_rangeSlider.Values[0]);

            Toast.MakeText(Activity, $"S-a salvat intervalul {MainActivity.State.HourOfStartAutoNightTime}:00 - {MainActivity.State.HourOfEndAutoNightTime}:00 pentru modul de noapte", ToastLength.Long).Show();
        }


        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater){
            // The menu is cleared before inflating, so only the save item from this menu is shown.
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.toolbar_save, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item){
            // Returns false when detached or when the item is not save, so other handlers can take
            // it.
            if (Activity == null)
                return false;
            if (item.ItemId != Resource.Id.save) 
                return false;
            // Only the title is put back here; the subtitle "Interval orar mod noapte" stays on
            // the shared toolbar.
            _toolbar.SetTitle(Resource.String.app_name);
            Activity.SupportFragmentManager.PopBackStack();
            MainActivity?.ReloadSettings(false);
            return true;
        }
    }
}
