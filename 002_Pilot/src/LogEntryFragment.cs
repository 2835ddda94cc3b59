/*
 * Shows a single log entry's timestamp, translated type, value and details. The list screen passes
 * the entry in through the write-only LogEntry property before the fragment is shown. OnCreateView
 * copies the entry into a ViewModel, which keeps it when the fragment is recreated, for example
 * after rotation. OnResume then fills the text views from the ViewModel each time the screen
 * resumes. The close menu item pops the fragment off the back stack, as back does.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic.Converters;
using Pilot.Logic.Models;
using System;
using AndroidX.Core.View;

namespace Pilot
{
    public class LogEntryFragment : AndroidX.Fragment.App.Fragment, IMenuProvider
    {
        /// <summary>
        /// Set only through the LogEntry property and never saved to the bundle, so it is null in a
        /// recreated fragment, where the ViewModel is the only source.
        /// </summary>
        private LogEntry _logEntry;
        private LogEntryViewModel _viewModel;

        private TextView _logEntryTypeText;
        private TextView _logEntryTimestampText;
        private TextView _logEntryIdentifierText;
        private TextView _logEntryDetailsText;

        public LogEntry LogEntry
        {
            set => _logEntry = value;
        }

        public override void OnCreate(Bundle savedState)
        {
            try
            {
                // The flag is set before base.OnCreate; any exception is reported to App Center
                // and swallowed, so creation continues.
                HasOptionsMenu = true;
                base.OnCreate(savedState);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

                // Use this to return your custom view for this Fragment
                var view = inflater.Inflate(Resource.Layout.fragment_log_details, container, false);

                // ViewModelProvider scoped to this fragment returns the same LogEntryViewModel
                // instance when the fragment is recreated, as long as the fragment itself is not
                // finished.
                _viewModel = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(LogEntryViewModel))) as LogEntryViewModel;

                // Copying only when the ViewModel is empty keeps an entry that survived a
                // rotation, while a newly created fragment fills the ViewModel on its first view.
                if (_viewModel.LogEntry == null && _logEntry != null)
                {
                    _viewModel.LogEntry = _logEntry;
                }

                _logEntryTimestampText = view.FindViewById<TextView>(Resource.Id.log_entry_details_timestamp_text);
                _logEntryTypeText = view.FindViewById<TextView>(Resource.Id.log_entry_details_type_text);
                _logEntryIdentifierText = view.FindViewById<TextView>(Resource.Id.log_entry_details_value_text);
                _logEntryDetailsText = view.FindViewById<TextView>(Resource.Id.log_entry_details_content_text);

                return view;
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                // A new exception is thrown after reporting, because the fragment cannot continue without its view.
                throw new Exception("CODF - OnCreateView");
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // After a process restore the entry is gone, so the screen goes back to the list.
            if (_viewModel.LogEntry == null)
            {
                Activity.SupportFragmentManager.PopBackStack();
                return;
            }
            // Stored time is converted to the device's local zone and shown as day-month-year with
            // 24-hour time.
            _logEntryTimestampText.Text = _viewModel.LogEntry.Timestamp.ToLocalTime().ToString("dd-MM-yyyy HH:mm:ss");
            _logEntryTypeText.Text = LogEntryConverter.GetTranslatedType(_viewModel.LogEntry);
            _logEntryIdentifierText.Text = _viewModel.LogEntry.Value;
            _logEntryDetailsText.Text = _viewModel.LogEntry.Details;
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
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
                // Popping recreates the list fragment's view, and its OnCreateView sets the
                // toolbar titles again, so the toolbar is left as it is here.
                Activity.SupportFragmentManager.PopBackStack();
                return true;
            }

            return false;
        }
    }
}
