/*
 * Shows a title-less dialog whose close button only dismisses it and whose details text callers
 * can change. UpdateAdditionalText uses the text view found in OnCreate, so it needs the dialog to
 * have been created first.
 */
using Android.App;
using Android.OS;
using Android.Widget;

namespace Pilot
{
    public class ServerConnectionDownDialog : Dialog
    {
        TextView _additionalDetailsText;

        public ServerConnectionDownDialog(Activity activity) : base(activity) { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // NoTitle has to be requested before SetContentView or Android throws.
            RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.ServerConnectionDownDialog);

            _additionalDetailsText = FindViewById<TextView>(Resource.Id.additionalDetailsText);

            // The as cast yields null if the view is missing or not a Button, and in that case no
            // handler is attached.
            var button = FindViewById(Resource.Id.closeAppButton) as Button;

            if (button != null)
            {
                button.Click += delegate {
                    Dismiss();
                };
            }
        }

        public void UpdateAdditionalText(string value)
        {
            _additionalDetailsText.Text = value;
        }
    }
}
