/*
 * A dialog with no title bar that shows a main connection-down message and an extra line of
 * details. The close button is optional in its layout; when the button is present, clicking it
 * dismisses the dialog.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Evnolio.Pilot;
namespace Pilot
{
    public class ConnectionDownDialog : Dialog
    {
        private TextView _additionalDetailsText;
        private TextView _connectionDownMessage;

        public ConnectionDownDialog(Activity activity) : base(activity)
        { }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int) Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ConnectionDownLayout);
            _additionalDetailsText = FindViewById<TextView>(Resource.Id.additionalInfo);
            _connectionDownMessage = FindViewById<TextView>(Resource.Id.connectionDownMessage);
            var closeButton = (Button)FindViewById(Resource.Id.closeButton);
            // If the layout has no close button, nothing is hooked up, and the dialog closes only
            // in the ways a plain Dialog allows.
            if (closeButton != null)
                closeButton.Click += (e, a) =>
                {
                    Dismiss();
                };
        }

        /// <summary>
        /// Both update methods write to views looked up in OnCreate, so they work only once the
        /// dialog has been created.
        /// </summary>
        public void UpdateAdditionalText(string value)
        {
            _additionalDetailsText.Text = value;
        }

        public void UpdateMainText(string value)
        {
            _connectionDownMessage.Text = value;
        }
    }
}
