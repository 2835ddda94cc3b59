/*
 * Shows the orders saved on the device as a list, newest first, and opens a detail screen for the
 * one tapped. The list is rebuilt from a JSON array stored in shared preferences each time
 * RefreshAdapter runs. The parsed orders are kept in _savedOrders so that a row position maps back
 * to its order. Tapping a row pushes a CurrentOrderDetailFragment onto the back stack. The toolbar
 * back item pops the back stack only when no such detail fragment is still in place. The toolbar
 * belongs to the activity, so this fragment overwrites its title and subtitle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Evnolio.Mobile.Communications.Common;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNetCore.SignalR.Client;
using Pilot.Logic;
using Pilot.Logic.Converters;
using Pilot.Logic.Models;
using Xamarin.Essentials;
using Orientation = Android.Content.Res.Orientation;

namespace Pilot
{
    public class OrdersFragment : Fragment, IMenuProvider
    {
        private List<SavedOrder> _savedOrders = new List<SavedOrder>();
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private ListView _listView;
        private CurrentOrderDetailFragment _currentOrderDetailFragment;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Registering with ViewLifecycleOwner and State.Resumed shows this menu only while the
            // view is resumed, and removes it when the view is destroyed.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
            var view = inflater.Inflate(Resource.Layout.orders_fragment, container, false);

            // The toolbar is found on the activity rather than the inflated view, because it is
            // part of the activity layout.
            _toolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarx);
            _listView = view.FindViewById<ListView>(Resource.Id.list);

            _toolbar.Title = "Comenzi";
            _toolbar.Subtitle = "Comenzile preluate anterior";
            
            // Must run after _listView is assigned, since it sets that view's adapter. It also
            // fills _savedOrders, which the click handler below reads.
            RefreshAdapter();

            _listView.ItemClick += (object sender, AdapterView.ItemClickEventArgs args) =>
            {
                try
                {
                    // With no saved orders the list shows one placeholder row, so position 0 has
                    // no matching order. Returning here keeps ElementAt from throwing.
                    if (_savedOrders.Count == 0)
                    {
                        return;
                    }

                    // Row positions match _savedOrders because the adapter rows were built from
                    // this same sorted list, in the same order.
                    var selectedOrder = _savedOrders.ElementAt(args.Position);
                    // The flag is set before the detail fragment is built, so the fragment
                    // receives the order with it already set.
                    selectedOrder.NotifiedArrival = !selectedOrder.IsCurrent;

                    var transaction = Activity.SupportFragmentManager.BeginTransaction();

                    // The reference is kept so that OnMenuItemSelected can tell whether this
                    // detail screen is still in place.
                    _currentOrderDetailFragment = new CurrentOrderDetailFragment(selectedOrder, true);
                    // Adding the transaction to the back stack lets PopBackStack return to this
                    // list.
                    transaction.AddToBackStack(null);
                    transaction.Replace(Resource.Id.fragmentContainer, _currentOrderDetailFragment);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Any failure while opening the detail is reported to App Center and otherwise
                    // ignored.
                    Crashes.TrackError(e);
                }
            };

            return view;
        }

        private ArrayAdapter<string> GetAdapter()
        {
            // A missing log key yields an empty string, which ParseSavedOrders turns into an empty
            // list.
            var preferences = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            var existing = preferences.GetString(ApplicationStrings.ApplicationOrdersLog, string.Empty);

            // _savedOrders is replaced here, so it stays in step with the rows returned below.
            _savedOrders = ParseSavedOrders(existing).OrderByDescending(o => o.Timestamp).ToList();

            // With no orders a single message row is shown instead. The click handler relies on
            // _savedOrders being empty in that case.
            List<string> content = _savedOrders.Count != 0
                ? _savedOrders.Select(x => SavedOrderConverter.GetStringRepresentation(x)).ToList()
                : new List<string>() { "Nu există nici o comandă salvată pe acest dispozitiv de când s-a schimbat versiunea" };

            return new ArrayAdapter<string>(Activity.ApplicationContext, Android.Resource.Layout.SimpleListItem1, content);
        }

        private IEnumerable<SavedOrder> ParseSavedOrders(string existing)
        {
            var items = new List<SavedOrder>();

            // Null, empty or whitespace-only input gives an empty list without any parsing.
            if (string.IsNullOrWhiteSpace(existing))
            {
                return items;
            }

            // If parsing throws, the empty list from above is returned, so a corrupt log shows as
            // no saved orders.
            try
            {
                // Deserializing the literal "null" gives null, which counts as an empty list.
                items = System.Text.Json.JsonSerializer.Deserialize<List<SavedOrder>>(existing, new System.Text.Json.JsonSerializerOptions()
                {
                    PropertyNameCaseInsensitive = true,
                }) ?? new List<SavedOrder>();
            }
            catch
            {
            }

            return items;
        }

        /// <summary>
        /// Each call re-reads preferences and replaces both the adapter and _savedOrders.
        /// </summary>
        public void RefreshAdapter()
        {
            _listView.Adapter = GetAdapter();
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // Clearing first leaves only this fragment's items in the toolbar.
            if (menu != null)
                menu.Clear();

            menuInflater.Inflate(Resource.Menu.orders, menu);
        }

        /// <summary>
        /// Returns true only when it handles the back item itself. False leaves the item to other
        /// handlers.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            if (item.ItemId != Resource.Id.arrow_back_button)
            {
                return false;
            }

            // While the detail fragment opened from this list has not been removed, this handler
            // does nothing and returns false.
            if (_currentOrderDetailFragment != null && !_currentOrderDetailFragment.IsRemoved)
            {
                return false;
            }

            // Restores the app-name title and clears the subtitle set in OnCreateView before
            // leaving the screen.
            _toolbar?.SetTitle(Resource.String.app_name);
            _toolbar.Subtitle = string.Empty;
            Activity.SupportFragmentManager.PopBackStack();

            return true;
        }
    }
}
