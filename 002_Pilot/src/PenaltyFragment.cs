/*
 * Displays the penalty that is active for the driver, read from MainActivity state each time the
 * screen resumes, and offers a menu item to re-run the activation status query. OnCreateView only
 * finds the two text views. OnResume fills them, so the text is rebuilt whenever the fragment
 * returns to the foreground. A code of "XX" gets a fixed message in place of the penalty details.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using System;
using System.Text;
using Xamarin.Essentials;

namespace Pilot
{
    public class PenaltyFragment : Fragment, IMenuProvider
    {
        private TextView _detailsTextView;
        private TextView _codeTextView;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, 
            Bundle savedInstanceState)
        {
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
            var view = inflater.Inflate(Resource.Layout.penality_fragment, container, false);

            _detailsTextView = view.FindViewById<TextView>(Resource.Id.activationDetailsTextView);
            _codeTextView = view.FindViewById<TextView>(Resource.Id.nanoCodeTextView);

            return view;
        }

        public override void OnCreate(Bundle savedState)
        {
            // The menu items themselves come from the IMenuProvider methods registered in
            // OnCreateView.
            HasOptionsMenu = true;
            base.OnCreate(savedState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // This cast assumes the host is MainActivity. With no active penalty, the views keep
            // whatever text they already had.
            var penalty = ((MainActivity)Activity).State.ActivePenalty;
            if (penalty == null)
            {
                return;
            }

            // This code gets its own fixed text, and the name and times are skipped.
            if (penalty.Code == "XX")
            {
                _detailsTextView.Text = "Indicativ suspendat pentru neplată. Vă rugam să urgentați achitarea taxei!";
                _codeTextView.Text = "XX";
                return;
            }

            _codeTextView.Text = penalty.Code;

            var sb = new StringBuilder();

            sb.AppendLine("PENALIZARE ACTIVĂ");
            sb.AppendLine();

            sb.AppendLine(penalty.Name);

            // Start and end are both optional. Each one is converted to local time and shown as a
            // short time. The end part is appended to the same line as the start part.
            if (penalty.Start.HasValue)
                sb.Append("activă de la " + penalty.Start.Value.ToLocalTime().ToShortTimeString());

            if (penalty.End.HasValue)
                sb.Append(" până la " + penalty.End.Value.ToLocalTime().ToShortTimeString());

            _detailsTextView.Text = sb.ToString();
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            if (menu != null)
                menu.Clear();

            menuInflater.Inflate(Resource.Menu.re_query, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (Activity == null)
            {
                return false;
            }

            if (item.ItemId == Resource.Id.menu_re_query)
            {
                // The lambda is queued on the main thread and the method returns at once, so the
                // item counts as handled before the query finishes.
                MainThread.BeginInvokeOnMainThread(async () => await (Activity as MainActivity).ReQueryActivationStatusAsync());
                return true;
            }

            return false;
        }
    }
}
