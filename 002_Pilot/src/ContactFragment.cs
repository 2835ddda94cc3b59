/*
 * Shows a contact page with an address and a phone number chosen by the tenant stored in
 * MainActivity's State, plus a toolbar back item that leaves the page. The view is inflated in
 * OnCreateView, while the text is filled in OnResume, so a tenant change takes effect each time
 * the page returns to the foreground.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using System.Text;

namespace Pilot
{
    public class ContactFragment : Fragment, IMenuProvider
    {
        private TextView _addressTextView;
        private TextView _phoneNumberTextView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // adaugam manual la activitate providerul de meniu
            // Registered against the view lifecycle and resumed state, so the back menu exists
            // only while this page is visible and is removed with its view.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            View rootView = inflater.Inflate(Resource.Layout.fragment_contact, container, false);

            _addressTextView = rootView.FindViewById<TextView>(Resource.Id.textViewAddress);
            _phoneNumberTextView = rootView.FindViewById<TextView>(Resource.Id.textViewPhoneNumber);

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Null when the host is not a MainActivity or has no State, and a null tenant matches
            // none of the checks below.
            var tenant = (Activity as MainActivity)?.State?.Tenant;

            // Each of the three known tenant identifiers gets its own fixed address and phone
            // text, and the method returns right after filling them.
            if (tenant == "WELVINOR")
            {
                DisplayWelvinorDetails();
                return;
            }

            if (tenant == "GENERAL")
            {
                DisplayGeneralDetails();
                return;
            }

            if (tenant == "ZENTALOR")
            {
                DisplayZentalorDetails();
                return;
            }

            // Any other tenant value, null included, gets the default details, the only branch
            // that shows AdditionalMessage.
            DisplayLannomexDetails(); 
        }

        /// <summary>
        /// Optional text shown above the default details; null, empty or whitespace-only values are
        /// skipped.
        /// </summary>
        public string AdditionalMessage { get; set; }

        private void DisplayLannomexDetails() 
        {
            var details = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(AdditionalMessage))
            {
                details.AppendLine(AdditionalMessage);
                // The empty line separates the message from the name that follows.
                details.AppendLine();
            }

            details.AppendLine("NORDWIND SOFTWARE");

            _addressTextView.Text = details.ToString();
            _phoneNumberTextView.Text = "0300 000 001";
        }

        private void DisplayZentalorDetails()
        {
            _addressTextView.Text = "Oraș Exemplu, Str. Exemplului, Nr. 1";
            _phoneNumberTextView.Text = "0300 000 002";
        }

        private void DisplayGeneralDetails() 
        {
            _addressTextView.Text = "Oraș Exemplu, Str. Exemplului, Nr. 2";
            _phoneNumberTextView.Text = "0300 000 003";
        }

        private void DisplayWelvinorDetails() 
        {
            _addressTextView.Text = "Oraș Exemplu, Str. Exemplului, Nr. 3";
            _phoneNumberTextView.Text = "0300 000 004";
        }

        #region IMenuProvider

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

            if (item.ItemId != Resource.Id.action_back)
            {
                return false;
            }

            // PopBackStack is queued rather than run at once, and returns to the page that added
            // this one.
            Activity.SupportFragmentManager.PopBackStack();

            return true;
        }

        #endregion
    }
}
