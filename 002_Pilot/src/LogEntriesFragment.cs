/*
 * Shows the log entries saved on the device in a list, newest first, and opens a detail screen for
 * the entry that is tapped. GetAdapter reads a JSON string from the app's private shared
 * preferences and parses it into _logEntries. It then builds one display string per entry in the
 * same order, so a row position can be used directly as an index into _logEntries. A menu
 * provider, registered for the view's lifetime, adds a close item that restores the activity
 * toolbar and pops back to the previous screen.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic;
using Pilot.Logic.Converters;
using Pilot.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AndroidX.Core.View;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot
{
    public class LogEntriesFragment : AndroidX.Fragment.App.Fragment, IMenuProvider
    {
        /// <summary>
        /// GetAdapter keeps this sorted newest first, and its order must match the adapter rows
        /// because the click handler uses a tapped position as an index into it.
        /// </summary>
        private List<LogEntry> _logEntries = new();
        private Toolbar _toolbar;
        private ListView _listView;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Tying the provider to ViewLifecycleOwner with State.Resumed shows the menu only
            // while the fragment is resumed and removes it when the view is destroyed.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

            // Use this to return your custom view for this Fragment
            var view = inflater.Inflate(Resource.Layout.fragment_log_entries, container, false);

            // The toolbar belongs to the hosting activity rather than this fragment's layout, so
            // other screens share it; that is why the close item restores its title.
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
            _listView = view.FindViewById<ListView>(Resource.Id.log_entries_list_view);

            _toolbar.Title = "Jurnal";
            _toolbar.Subtitle = "Evenimente de aplicație";


            _listView.Adapter = GetAdapter();
            _listView.ItemClick += (sender, args) =>
            {
                try
                {
                    // With no entries, the adapter holds only a placeholder row that has no entry
                    // behind it, so a tap on it does nothing.
                    if (_logEntries.Count == 0) return;
                    var fragment = new LogEntryFragment { LogEntry = _logEntries.ElementAt(args.Position) };
                    var trans = Activity.SupportFragmentManager.BeginTransaction();
                    // Adding to the back stack lets back or the detail screen's close item return
                    // to this list.
                    trans.AddToBackStack(null);
                    trans.Replace(Resource.Id.fragmentContainer, fragment);
                    trans.Commit();
                }
                catch (Exception exc)
                {
                    // Failures are reported to App Center and swallowed, so a failed tap leaves
                    // the list showing.
                    Crashes.TrackError(exc);
                }
            };


            return view;
        }

        private ArrayAdapter<string> GetAdapter()
        {
            ISharedPreferences prefs = Activity.ApplicationContext.GetSharedPreferences(ApplicationStrings.ApplicationId, FileCreationMode.Private);
            string existing = prefs.GetString(ApplicationStrings.ApplicationLogEntries, string.Empty);

            // For example, entries stamped 10:00 and 12:00 come out as [12:00, 10:00].
            _logEntries = ParseLogEntries(existing).OrderByDescending(o => o.Timestamp).ToList();

            // Sorting again by the same key is stable and leaves the order unchanged, so row i
            // shows _logEntries[i].
            List<string> items = _logEntries.Count == 0
                ? new List<string> { "Nu există evenimente salvate pe acest dispozitiv de când s-a instalat" }
                : _logEntries.OrderByDescending(x => x.Timestamp).Select(x => LogEntryConverter.GetStringRepresentation(x)).ToList();

            return new ArrayAdapter<string>(Activity.ApplicationContext, Android.Resource.Layout.SimpleListItem1, items);
        }

        private IEnumerable<LogEntry> ParseLogEntries(string existing)
        {
            var result = new List<LogEntry>();
            // An empty or whitespace-only preference, as before anything is logged, returns the
            // empty list without calling the serializer.
            if (string.IsNullOrWhiteSpace(existing)) return result;

            try
            {
                // Case-insensitive matching lets a key such as "timestamp" fill Timestamp;
                // malformed JSON throws, and the catch leaves the empty list in place.
                result = JsonSerializer.Deserialize<List<LogEntry>>(existing, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch
            {
                // ignored
            }

            return result;
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            // Clearing first removes any items already in the menu, so only the items inflated
            // from the home menu remain.
            if (menu != null) menu.Clear();
            menuInflater.Inflate(Resource.Menu.home, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            // Handle action bar item clicks here. The action bar will
            // automatically handle clicks on the Home/Up button, so long
            // as you specify a parent activity in AndroidManifest.xml.
            if (Activity == null) return false;
            var id = item.ItemId;
            if (id == Resource.Id.menu_item_close)
            {
                // The activity toolbar outlives this fragment, so the title and the subtitle set
                // in OnCreateView are reset before the fragment is popped.
                _toolbar.SetTitle(Resource.String.app_name_pilot);
                _toolbar.Subtitle = string.Empty;
                Activity.SupportFragmentManager.PopBackStack();
                return true;
            }

            return false;
        }
    }
}
