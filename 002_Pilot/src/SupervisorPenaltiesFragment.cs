/*
 * Lists the penalties applied to cabs, fetched from the backend and split across three tabs by
 * penalty code. A tab button sets _state and calls RefreshSupervisorPenalties. That method shows
 * the loading text, highlights the active button, gets an access token, fetches the applied
 * penalties and passes them to FormatTimedPenalties. FormatTimedPenalties keeps only the penalties
 * for the current tab and writes one line for each. OnResume and the refresh menu item reload in
 * the same way, and the close item pops the fragment off the back stack.
 */
using System.Linq;
using System.Text;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using Android.Graphics;
using Fragment = AndroidX.Fragment.App.Fragment;
using Lifecycle = AndroidX.Lifecycle.Lifecycle;
using Pilot.Logic;
using Pilot.Logic.Models;

namespace Pilot
{
    public class SupervisorPenaltiesFragment : Fragment, IMenuProvider
    {
        private ProgressBar _progressBar;
        private TextView _detailsTextView;
        private Button _penaltiesButton;
        private Button _paymentButton;
        private Button _miscButton;

        /// <summary>
        /// The Penalties tab is shown first.
        /// </summary>
        private SupervisorPenaltiesState _state = SupervisorPenaltiesState.Penalties;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Registered against the view's lifecycle, so the menu goes away with the view and is
            // shown only while this fragment is resumed.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.supervisor_penalties_view_pager, container, false);

            _detailsTextView = view.FindViewById<TextView>(Resource.Id.supervisorPenalties_details_textView);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.supervisorPenaltiesProgressIndicator);

            _penaltiesButton = view.FindViewById<Button>(Resource.Id.supervisorPenaltiesPenaltiesButton);
            _paymentButton = view.FindViewById<Button>(Resource.Id.supervisorPaymentButton);
            _miscButton = view.FindViewById<Button>(Resource.Id.supervisorPenaltiesMiscButton);

            // Each button records the chosen tab and then fetches the penalties again. The list is
            // not filtered from data already on screen.
            _penaltiesButton.Click += (a, b) =>
            {
                _state = SupervisorPenaltiesState.Penalties;
                RefreshSupervisorPenalties();
            };
            _paymentButton.Click += (a, b) =>
            {
                _state = SupervisorPenaltiesState.Payment;
                RefreshSupervisorPenalties();
            };
            _miscButton.Click += (a, b) =>
            {
                _state = SupervisorPenaltiesState.Misc;
                RefreshSupervisorPenalties();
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
            RefreshSupervisorPenalties();
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menu?.Clear();
            // Inflate the menu items for use in the action bar
            menuInflater.Inflate(Resource.Menu.action_menu, menu);
            // Inflate the menu to replace the action bar when needed.
            menuInflater.Inflate(Resource.Menu.navigation, menu);
        }

        /// <summary>
        /// Returns false for any other item so other menu providers or the activity can handle it.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            var activity = Activity;
            if (activity == null) return false;

            switch (item.ItemId)
            {
                case Resource.Id.action_close_settings:
                    // Pop off backstack.
                    activity.SupportFragmentManager.PopBackStack();
                    return true;
                case Resource.Id.action_refresh:
                    RefreshSupervisorPenalties();
                    return true;
                default:
                    return false;
            }
        }

        private void RenderButtons()
        {
            // RGB values. Only the button matching _state gets the selected colour.
            var selected = new Color(3, 219, 90);
            var unselected = new Color(214, 215, 215);

            _penaltiesButton.SetBackgroundColor(this._state == SupervisorPenaltiesState.Penalties ? selected : unselected);
            _paymentButton.SetBackgroundColor(this._state == SupervisorPenaltiesState.Payment ? selected : unselected);
            _miscButton.SetBackgroundColor(this._state == SupervisorPenaltiesState.Misc ? selected : unselected);
        }

        private void RefreshSupervisorPenalties()
        {
            var mainActivity = Activity as MainActivity;
            RequireActivity().RunOnUiThread(async () =>
            {
                _detailsTextView.Text = "SE ÎNCARCĂ INFORMAȚIILE";
                _progressBar.Visibility = ViewStates.Visible;
                RenderButtons();

                // With no backend client the method returns here, and the loading text and
                // progress bar stay on screen.
                if (mainActivity?.BackendClient == null) return;

                // A token is fetched on every refresh and passed to the penalties request.
                var token = await mainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                var penalties = await mainActivity.BackendClient.GetAppliedPenaltiesAsync(token);

                _detailsTextView.Text = FormatTimedPenalties(penalties);
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        private string FormatTimedPenalties(System.Collections.Generic.IEnumerable<ActivePenalty> penalties)
        {
            var builder = new StringBuilder();

            // Where is lazy, so _state is read while the foreach below runs, not when Where is
            // called. The Penalties tab keeps every code except "XX" and "DRV", Payment keeps only
            // "XX", and any other state keeps only "DRV". The comparisons are exact string
            // matches.
            var filteredPenalties = penalties.Where(p =>
            {
                if (_state == SupervisorPenaltiesState.Penalties)
                    return p.Code != "XX" && p.Code != "DRV";
                if (_state == SupervisorPenaltiesState.Payment)
                    return p.Code == "XX";
                return p.Code == "DRV";
            });

            foreach (var penalty in filteredPenalties)
            {
                // End is converted to local time and formatted as day-month hour:minute. With no
                // End the suffix stays empty, so the line has no parentheses.
                var endTime = penalty.End.HasValue ? penalty.End.Value.ToLocalTime().ToString("dd-MM HH:mm") : string.Empty;
                if (!string.IsNullOrWhiteSpace(endTime))
                    endTime = " (" + endTime + ")";

                // "XX" rows show only the cab identifier. Other rows show "identifier - name"
                // followed by the end time in parentheses when there is one.
                builder.AppendLine(penalty.Code == "XX" ? penalty.CabIdentifier : $"{penalty.CabIdentifier} - {penalty.Name}{endTime}");
            }

            return builder.ToString();
        }
    }
}
