/*
 * Shows an about screen with the version name, a short code and device information HTML fetched
 * from the backend into a WebView. OnCreateView inflates the layout, caches the views and
 * registers the fragment as a menu provider. OnResume fills the views each time the fragment
 * returns to the foreground. Tapping the app key label replaces its text with the registration
 * code, and the menu's close item pops the fragment back stack.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Graphics;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using Pilot.Logic;
using AndroidX.Core.View;
using AndroidX.Core.View.Accessibility;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using Exception = System.Exception;

namespace Pilot
{
    public class AboutFragment : Fragment, IMenuProvider
    {
        private TextView _versionTextView;
        private TextView _appKeyTextView;
        private TextView _shortCodeTextView;
        private WebView _infoWebView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The provider is tied to ViewLifecycleOwner with state Resumed, so the menu shows
            // only while the view is resumed and is removed when the view is destroyed. A
            // recreated view therefore does not add a second provider.
            Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);

            var view = inflater.Inflate(Resource.Layout.fragment_about, container, false);
            _versionTextView = view.FindViewById<TextView>(Resource.Id.appinfo_version);
            _shortCodeTextView = view.FindViewById<TextView>(Resource.Id.short_code);
            _appKeyTextView = view.FindViewById<TextView>(Resource.Id.appinfo_app_key);
            _infoWebView = view.FindViewById<WebView>(Resource.Id.device_info);

            _appKeyTextView.Click += AppKeyTextView_Click;

            return view;
        }

        private MainActivity MainActivity => Activity as MainActivity;

        private void AppKeyTextView_Click(object sender, EventArgs e)
        {
            // The null-conditionals cover an activity that is not a MainActivity or has no state;
            // a null code also falls back to the fixed text.
            _appKeyTextView.Text = MainActivity?.State?.RegistrationCode ?? "dispozitiv neînregistrat";
        }

        public override void OnCreate(Bundle savedState)
        {
            base.OnCreate(savedState);
        }

        public override async void OnResume()
        {
            base.OnResume();
            // This runs on every resume, so the device info is fetched again each time. The token
            // has to be awaited before the backend call that needs it. A failure at any step lands
            // in the catch and ends the method, and views set before the failure keep their new
            // values.
            try
            {
                _versionTextView.Text = VersionExtensions.GetVersionName();
                _shortCodeTextView.Text = MainActivity.NanoCode;
                var accessToken = await MainActivity.State.AuthorizationDetails.GetAccessTokenAsync();
                var html = await MainActivity.BackendClient.GetDeviceInfoAsync(accessToken);
                

                // Blank or whitespace HTML leaves the WebView as it was. The transparent
                // background lets the layout show behind the page.
                if (!string.IsNullOrWhiteSpace(html))
                {
                    _infoWebView.SetBackgroundColor(Color.Transparent);
                    _infoWebView.LoadData(html, "text/html", "UTF-8");
                }
            }
            catch
            {
            }
        }


        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menu?.Clear();
            menuInflater.Inflate(Resource.Menu.menu_about, menu);
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            // Only the close item is handled here; returning false leaves other items to other
            // handlers.
            if (Activity == null)
                return false;

            if (item.ItemId != Resource.Id.info_close)
                return false;

            Activity.SupportFragmentManager.PopBackStack();
            return true;
        }
    }
}
