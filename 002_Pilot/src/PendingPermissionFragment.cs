/*
 * Asks for coarse and fine location permission when the button is tapped, skipping the system
 * request if both are already granted. The request goes through ActivityCompat on the hosting
 * activity. The result with request code 2 is therefore delivered to the activity, not to this
 * fragment.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;

namespace Pilot
{
    public class PendingPermissionFragment : Fragment
    {
        private Button _allowLocationButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.pending_permission_fragment, container, false);

            _allowLocationButton = view.FindViewById<Button>(Resource.Id.button);

            _allowLocationButton.Click += (sender, args) =>
            {
                AskGenericPermissions(
                    new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation },
                    2
                );
            };

            return view;
        }

        private void AskGenericPermissions(string[] permissions, int requestCode)
        {
            // Only when every listed permission is already granted is no request sent.
            if (HasPermissions(permissions))
            {
                return;
            }

            ActivityCompat.RequestPermissions(Activity, permissions, requestCode);
        }

        /// <summary>
        /// Returns false for a null or empty array. Otherwise it returns true only if every
        /// permission is granted. After the first denial, the &amp;&amp; skips the remaining
        /// checks.
        /// </summary>
        private bool HasPermissions(string[] permissions)
        {
            bool ok = true;

            if (permissions == null || permissions.Length == 0)
            {
                return false;
            }

            foreach (string permission in permissions)
            {
                ok = ok && HasPermission(permission);
            }

            return ok;
        }

        private bool HasPermission(string manifestPermission)
        {
            // The check uses the hosting activity as its context.
            return ContextCompat.CheckSelfPermission(Activity, manifestPermission) == Permission.Granted;
        }

        public override void OnResume()
        {
            base.OnResume();
        }
    }
}
