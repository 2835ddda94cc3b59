/*
 * Shows a text list of stations fetched from the backend, filtered by the Free, Busy or All
 * buttons and sorted by distance or by name. Each button sets _state and calls
 * RefreshStationOverview, which gets an access token, loads the stations and stationed devices,
 * and passes them to FormatStations to build one line per matching station. Each resume resets the
 * sort order from MainActivity.State.StationOverviewDefaultSort, and a click on the activity
 * toolbar flips the order and reloads. The toolbar is found and its click handler attached in
 * OnAttach, and OnDetach removes the handler.
 */
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Pilot.Logic;
using System;
using System.Linq;
using System.Text;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using Android.Graphics;
using Fragment = AndroidX.Fragment.App.Fragment;
using Lifecycle = AndroidX.Lifecycle.Lifecycle;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Pilot.Logic.Models;

namespace Pilot
{

    public class StationsOverviewFragment : Fragment, IMenuProvider
    {
        private Toolbar _toolbar;
        private ProgressBar _progressBar;
        private TextView _detailsTextView;
        private Button _freeButton;
        private Button _busyButton;
        private Button _allButton;
        /// <summary>
        /// Reset from MainActivity.State in each OnResume, so an order chosen from the toolbar
        /// lasts only until the fragment resumes again.
        /// </summary>
        private StationOverviewSortCriteria _sortCriteria;
        
        /// <summary>
        /// The Busy filter is the one shown first.
        /// </summary>
        private StationOverviewState _state = StationOverviewState.Busy;

        /// <summary>
        /// Not cached, so it becomes null once the fragment is detached. FormatStations checks for
        /// that.
        /// </summary>
        private MainActivity MainActivity => Activity as MainActivity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Registered against the view's lifecycle, so the menu is removed with the view and is
            // shown only while this fragment is resumed.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.stations_view_pager, container, false);

            _detailsTextView = view.FindViewById<TextView>(Resource.Id.stations_details_textView);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.stationsProgressIndicator);
            _freeButton = view.FindViewById<Button>(Resource.Id.stationsViewLiberButton);
            _busyButton = view.FindViewById<Button>(Resource.Id.stationsViewInComanda);
            _allButton = view.FindViewById<Button>(Resource.Id.stationsViewAll);

            // The buttons only change the filter and then reload everything from the backend. The
            // list is not filtered again from data already on screen.
            _freeButton.Click += (a, b) =>
            {
                _state = StationOverviewState.Free;
                RefreshStationOverview();
            };
            _busyButton.Click += (a, b) =>
            {
                _state = StationOverviewState.Busy;
                RefreshStationOverview();
            };
            _allButton.Click += (a, b) =>
            {
                _state = StationOverviewState.All;
                RefreshStationOverview();
            };

            return view;
        }

        public override void OnCreate(Bundle savedState)
        {
            HasOptionsMenu = true;
            base.OnCreate(savedState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Read here instead of in OnCreateView, so a default sort changed elsewhere takes
            // effect when the user returns to this fragment.
            _sortCriteria = MainActivity.State.StationOverviewDefaultSort;

            // Sets the subtitle again because InitToolbar ran at attach time, when _sortCriteria
            // still held its initial value.
            _toolbar.Subtitle = _sortCriteria == StationOverviewSortCriteria.Distance
                ? "în ordinea distanței"
                : "în ordine alfabetică";

            RefreshStationOverview();
        }

        [Obsolete("deprecated")]
        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);

            // KNOWN ISSUE: Workaround for 5.x devices where the method with Android.Content.Context argument doesn't get called.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M && _toolbar == null)
            {
                InitToolbar();
            }
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            // Both OnAttach overloads can run for the same attach. The null check makes
            // InitToolbar, and so the click subscription, run only once.
            if (context is Android.App.Activity && _toolbar == null)
            {
                InitToolbar();
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // Undoes the subscription made in InitToolbar. The toolbar belongs to the activity and
            // outlives this fragment, so the handler would otherwise keep running after detach.
            _toolbar.Click -= Toolbar_Click;
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menu?.Clear();
            // Inflate the menu items for use in the action bar
            menuInflater.Inflate(Resource.Menu.action_menu, menu);
            // Inflate the menu to replace the action bar when needed.
            menuInflater.Inflate(Resource.Menu.navigation, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            var activity = Activity;
            if (activity == null) return false;

            // Returns false for items other than refresh and close so other menu providers or the
            // activity can handle them.
            if (item.ItemId != Resource.Id.action_refresh && item.ItemId != Resource.Id.action_close_settings)
                return false;

            switch (item.ItemId)
            {
                case Resource.Id.action_close_settings:
                    // Pop off backstack.
                    activity.SupportFragmentManager.PopBackStack();
                    return true;
                case Resource.Id.action_refresh:
                    RefreshStationOverview();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Needs an attached activity because the toolbar is found through it. The subtitle
        /// reflects _sortCriteria as it is at attach time and is corrected in OnResume.
        /// </summary>
        private void InitToolbar()
        {
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
            _toolbar.Title = "Situația stațiilor";
            _toolbar.Subtitle = _sortCriteria == StationOverviewSortCriteria.Distance
              ? "în ordinea distanței"
              : "în ordine alfabetică";
            _toolbar.Click += Toolbar_Click;
        }

        private void RenderButtons()
        {
            // RGB values. Only the button whose state matches _state gets the selected colour, and
            // the other two get the unselected one.
            var selected = new Color(3, 219, 90);
            var unselected = new Color(214, 215, 215);

            _freeButton.SetBackgroundColor(this._state == StationOverviewState.Free ? selected : unselected);
            _busyButton.SetBackgroundColor(this._state == StationOverviewState.Busy ? selected : unselected);
            _allButton.SetBackgroundColor(this._state == StationOverviewState.All ? selected : unselected);
        }

        private void RefreshStationOverview()
        {
            var mainActivity = Activity as MainActivity;
            // All view changes happen inside this lambda, both before and after the awaited
            // backend calls.
            RequireActivity().RunOnUiThread(async () =>
            {
                _detailsTextView.Text = "SE ÎNCARCĂ INFORMAȚIILE";
                _progressBar.Visibility = ViewStates.Visible;
                RenderButtons();

                // With no backend client the method returns here, and the loading text and
                // progress bar stay on screen.
                if (mainActivity?.BackendClient == null) return;

                try
                {
                    var token = await mainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                    // The stations and the stationed devices are requested one after the other
                    // with the same token.
                    var stations = await mainActivity.BackendClient.GetStationsAsync(token);

                    var stationedDevices = await mainActivity.BackendClient.GetStationedDevicesAsync(token);

                    _detailsTextView.Text = FormatStations(stations, stationedDevices);
                    _progressBar.Visibility = ViewStates.Gone;
                }
                catch (Exception ex)
                {
                    // A failed refresh stays in the loading state; the refresh item tries again.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Returns an empty string once the fragment is detached. Otherwise it builds one line per
        /// station that passes the current filter, in the order set by _sortCriteria.
        /// </summary>
        private string FormatStations(System.Collections.Generic.IEnumerable<Services.Backend.GeoStation> stations,
            System.Collections.Generic.IEnumerable<StationedDevice> devices)
        {
            if (MainActivity == null) return string.Empty;

            var builder = new StringBuilder();
            var allDevices = devices.ToArray();

            // For distance, stations are ordered by ascending distance in metres from
            // MainActivity.State.LastLocation to each station's centroid. Otherwise they are
            // ordered by Name.
            foreach (var station in
                _sortCriteria == StationOverviewSortCriteria.Distance ?
                    stations.OrderBy(s => MainActivity.State.LastLocation.DistanceTo(GetLocation(s.CentroidLatitude, s.CentroidLongitude))) :
                    stations.OrderBy(s => s.Name))
                {
                // Devices are matched to stations by name, not by id. For example, if station A
                // has 2 devices and station B has none, All gives "A (2)" and "B (0)", Busy gives
                // only "A (2)", and Free gives only "B" without a count.
                var vehiclesInStation = allDevices.Count(s => s.StationName == station.Name);
                if(_state == StationOverviewState.All)
                    builder.AppendLine($"{station.Name} ({vehiclesInStation})");

                if (_state == StationOverviewState.Busy && vehiclesInStation > 0)
                    builder.AppendLine($"{station.Name} ({vehiclesInStation})");

                if (_state == StationOverviewState.Free && vehiclesInStation == 0)
                    builder.AppendLine(station.Name);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds a Location only so that DistanceTo can be used. "passive" is just the provider
        /// label, and the decimal coordinates are converted to double.
        /// </summary>
        private Location GetLocation(decimal latitude, decimal longitude)
        {
            return new Location("passive")
            {
                Latitude = (double) latitude,
                Longitude = (double) longitude
            };
        }

        private void Toolbar_Click(object sender, EventArgs e)
        {
            // The toolbar belongs to the activity, so a click is ignored unless this fragment is
            // the one in the main fragment container.
            var fragment = MainActivity.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            if (!(fragment is StationsOverviewFragment))
                return;

            // Switch to other sorting method
            _sortCriteria = _sortCriteria == StationOverviewSortCriteria.Distance
                ? StationOverviewSortCriteria.Alphabetic
                : StationOverviewSortCriteria.Distance;
            _toolbar.Subtitle = _sortCriteria == StationOverviewSortCriteria.Distance
               ? "în ordinea distanței"
               : "în ordine alfabetică";
            RefreshStationOverview();
        }
    }
}
