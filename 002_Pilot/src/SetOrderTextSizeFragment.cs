/*
 * Lets the user pick the order text size from a fixed list, previews it live and saves it. The
 * size is stored as a string in shared preferences under ApplicationTextSize. It is also copied
 * into MainActivity.State.TextSize, so other code can read it without going back to preferences.
 * When the screen opens, the stored size is selected, with "20" as the default. The back item pops
 * this screen and asks MainActivity to reload settings.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using System.Collections.Generic;
using System.Linq;
using Pilot.Logic;

namespace Pilot
{
    public class SetOrderTextSizeFragment : Fragment, IMenuProvider
    {
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private TextView _previewText;
        private Button _saveButton;
        private Spinner _textSizesSpinner;
        private MainActivity _mainActivity;

        /// <summary>
        /// The cast host is cached on first use. It is null if the host is not a MainActivity,
        /// which the back handler guards with ?.
        /// </summary>
        private MainActivity MainActivity => _mainActivity ?? (_mainActivity = Activity as MainActivity);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
            var view = inflater.Inflate(Resource.Layout.settings_orders_fragment, container, false);

            _toolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);
            _textSizesSpinner = view.FindViewById<Spinner>(Resource.Id.textSizesSpinner);
            _previewText = view.FindViewById<TextView>(Resource.Id.previewInfoText);
            _saveButton = view.FindViewById<Button>(Resource.Id.saveButton);

            _toolbar.Title = "Setări";
            _toolbar.Subtitle = "Dimensiune text";

            _saveButton.Click += SaveButtonOnClick;

            // Sizes are kept as strings because the spinner shows them directly, and the same
            // string is what gets saved.
            var textSizes = new List<string>()
            {
                "14", "16", "18", "20", "24", "28", "32", "40", "60"
            };

            var textSizesAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, textSizes);
            textSizesAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _textSizesSpinner.Adapter = textSizesAdapter;

            _textSizesSpinner.ItemSelected += (sender, args) =>
            {
                var selected = textSizes.ElementAt(args.Position);

                // A value that fails to parse falls back to 20.
                _previewText.TextSize = float.TryParse(selected, out var number) ? number : 20;
            };

            var preferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var savedTextSize = preferences.GetString(ApplicationStrings.ApplicationTextSize, "20");
            // A stored size that is not in the list, such as "22", gives an index of -1.
            _textSizesSpinner.SetSelection(textSizes.IndexOf(savedTextSize), true);
            // The preview is set directly here as well, so it shows the stored size even before
            // any selection event fires.
            _previewText.TextSize = float.TryParse(savedTextSize, out var savedNumber) ? savedNumber : 20;

            return view;
        }

        private void SaveButtonOnClick(object sender, System.EventArgs e)
        {
            var preferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var writer = preferences.Edit();
            // Commit writes synchronously, so preferences are updated before the in-memory state
            // below.
            writer.PutString(ApplicationStrings.ApplicationTextSize, _textSizesSpinner.SelectedItem.ToString());
            writer.Commit();

            // The same selected string is parsed again. Every value in the list fits in a short.
            MainActivity.State.TextSize = System.Convert.ToInt16(_textSizesSpinner.SelectedItem.ToString());

            Toast.MakeText(Activity, $"S-a salvat {MainActivity.State.TextSize} ca și dimensiune pentru textul de comandă", ToastLength.Long).Show();
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            if (menu != null)
                menu.Clear();

            menuInflater.Inflate(Resource.Menu.orders, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            if (item.ItemId == Resource.Id.arrow_back_button)
            {
                Activity.SupportFragmentManager.PopBackStack();
                // With ?., the reload is skipped if the host is not a MainActivity.
                MainActivity?.ReloadSettings(false);

                return true;
            }

            return false;
        }
    }
}
