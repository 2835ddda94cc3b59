/*
 * Shows a supervisor view with three tabs, Calls, Penalties and Trolls, each filled with fixed
 * lines of text built inside this class. A tab button sets _state and calls
 * RefreshSupervisorOverview. That method shows the loading text and progress bar, highlights the
 * active button, waits 1.5 seconds and then writes the text for the current tab. OnResume and the
 * refresh menu item call the same method, and the close item pops the fragment off the back stack.
 * No backend call is made here.
 */
using System.Text;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using Android.Graphics;
using Fragment = AndroidX.Fragment.App.Fragment;
using Lifecycle = AndroidX.Lifecycle.Lifecycle;
using Pilot.Logic;
using System.Threading.Tasks;

namespace Pilot
{
    public class SupervisorOverviewFragment : Fragment, IMenuProvider
    {
        private ProgressBar _progressBar;
        private TextView _detailsTextView;
        private Button _callsButton;
        private Button _penaltiesButton;
        private Button _trollsButton;

        /// <summary>
        /// Calls is the tab shown first.
        /// </summary>
        private SupervisorOverviewState _state = SupervisorOverviewState.Calls;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Registered against the view's lifecycle, so the menu goes away with the view and is
            // shown only while this fragment is resumed.
            RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.supervisor_view_pager, container, false);

            _detailsTextView = view.FindViewById<TextView>(Resource.Id.supervisor_details_textView);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.supervisorProgressIndicator);

            _callsButton = view.FindViewById<Button>(Resource.Id.supervisorCallsButton);
            _penaltiesButton = view.FindViewById<Button>(Resource.Id.supervisorPenaltiesButton);
            _trollsButton = view.FindViewById<Button>(Resource.Id.supervisorTrollsButton);

            // Each button only records the chosen tab and then runs the full refresh, including
            // the loading text and the delay.
            _callsButton.Click += (a, b) =>
            {
                _state = SupervisorOverviewState.Calls;
                RefreshSupervisorOverview();
            };
            _penaltiesButton.Click += (a, b) =>
            {
                _state = SupervisorOverviewState.Penalties;
                RefreshSupervisorOverview();
            };
            _trollsButton.Click += (a, b) =>
            {
                _state = SupervisorOverviewState.Trolls;
                RefreshSupervisorOverview();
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
            // Refreshing on each resume redraws the button colours and the text for the tab kept
            // in _state.
            RefreshSupervisorOverview();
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

            // Returns false for any other item so other menu providers or the activity can handle
            // it.
            switch (item.ItemId)
            {
                case Resource.Id.action_close_settings:
                    // Pop off backstack.
                    activity.SupportFragmentManager.PopBackStack();
                    return true;
                case Resource.Id.action_refresh:
                    RefreshSupervisorOverview();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// RGB values. Only the button matching _state gets the selected colour.
        /// </summary>
        private void RenderButtons()
        {
            var selected = new Color(3, 219, 90);
            var unselected = new Color(214, 215, 215);

            _callsButton.SetBackgroundColor(this._state == SupervisorOverviewState.Calls ? selected : unselected);
            _penaltiesButton.SetBackgroundColor(this._state == SupervisorOverviewState.Penalties ? selected : unselected);
            _trollsButton.SetBackgroundColor(this._state == SupervisorOverviewState.Trolls ? selected : unselected);
        }

        private void RefreshSupervisorOverview()
        {
            // Runs on the UI thread because every step changes views, including the steps after
            // the await.
            RequireActivity().RunOnUiThread(async () =>
            {
                _detailsTextView.Text = "SE ÎNCARCĂ INFORMAȚIILE";
                _progressBar.Visibility = ViewStates.Visible;
                RenderButtons();

                // HACK for supervisor
                await Task.Delay(1500);

                // _state is read after the delay. If two tabs are tapped within 1.5 seconds, both
                // pending refreshes show the tab tapped last.
                switch (_state)
                {
                    case SupervisorOverviewState.Calls:
                        _detailsTextView.Text = FormatCalls();
                        break;
                    case SupervisorOverviewState.Penalties:
                        _detailsTextView.Text = FormatPenalties();
                        break;
                    // Any state other than Calls and Penalties, including Trolls, falls through to
                    // FormatTrolls.
                    default:
                        _detailsTextView.Text = FormatTrolls();
                        break;
                }
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Each call entry is a header line, an indented status line and an empty separator line,
        /// always in the same order.
        /// </summary>
        private string FormatCalls()
        {
            var builder = new StringBuilder();

            builder.AppendLine("AS34T5 - ...");
            builder.AppendLine("         Trimis prin aplicație");
            builder.AppendLine("");

            builder.AppendLine("TGF22X - 183 (Balada)");
            builder.AppendLine("         Trimis prin aplicație");
            builder.AppendLine("");

            builder.AppendLine("GG1H21 - 223 (Dispecerat)");
            builder.AppendLine("         Trimis prin aplicație");
            builder.AppendLine("");

            builder.AppendLine("AU00OR - Anulat");
            builder.AppendLine("         S-a întrerupt apelul");
            builder.AppendLine("");

            builder.AppendLine("H5NO10 - 045 (La liber)");
            builder.AppendLine("         Trimis prin aplicație");
            builder.AppendLine("");

            builder.AppendLine("XHUIO4 - Anulat");
            builder.AppendLine("         Nu s-a găsit mașină");
            builder.AppendLine("");

            builder.AppendLine("II9TYU - 100 (La liber)");
            builder.AppendLine("         Alocat direct (Revenire)");
            builder.AppendLine("");
            builder.AppendLine("U49T91 - 101 (La liber)");
            builder.AppendLine("         Alocat direct (Revenire)");
            
            builder.AppendLine("");
            builder.AppendLine("HJ81E3 - 102 (La liber)");
            builder.AppendLine("         Alocat direct (Revenire)");

            builder.AppendLine("");

            builder.AppendLine("H5NO10 - 045 (La liber)");
            builder.AppendLine("         Trimis prin aplicație");

            builder.AppendLine("");

            builder.AppendLine("AU00OR - Anulat");
            builder.AppendLine("         Diverse");

            builder.AppendLine("");
            builder.AppendLine("AU00OR - Anulat");
            builder.AppendLine("         Informații despre comandă");

            builder.AppendLine("");


            return builder.ToString();
        }

        /// <summary>
        /// Four fixed lines, one per penalty, with no blank lines between them.
        /// </summary>
        private string FormatPenalties()
        {
            var builder = new StringBuilder();

            builder.AppendLine("110 - Furt comandă (03:45)");

            builder.AppendLine("056 - Înjură pe stație (01:45)");

            builder.AppendLine("122 - Întârziere la comandă (00:45)");

            builder.AppendLine("107 - Cursă fără ceas (00:55)");

            return builder.ToString();
        }

        /// <summary>
        /// Four fixed lines, one per entry, with no blank lines between them.
        /// </summary>
        private string FormatTrolls()
        {
            var builder = new StringBuilder();

            builder.AppendLine("117 - Balada");

            builder.AppendLine("033 - Dispecerat");

            builder.AppendLine("078 - Delfinariu");

            builder.AppendLine("119 - Anda");

            return builder.ToString();
        }
    }
}
