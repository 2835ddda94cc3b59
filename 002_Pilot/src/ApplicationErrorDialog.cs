/*
 * A dialog with no title bar that shows an error title and error details from its layout, and
 * closes when its close button is clicked.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Evnolio.Pilot;
namespace Pilot
{
    public class ApplicationErrorDialog : Dialog
    {
        private TextView _titleText;
        private TextView _detailsText;

        public ApplicationErrorDialog(Activity activity) : base(activity)
        { }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Android accepts window features only before content is set, so this call has to come
            // before SetContentView.
            RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ApplicationErrorLayout);

            _titleText = FindViewById<TextView>(Resource.Id.title);
            _detailsText = FindViewById<TextView>(Resource.Id.details);
            var closeButton = (Button)FindViewById(Resource.Id.closeButton);
            closeButton.Click += (e, a) =>
            {
                Dismiss();
            };
        }

        /// <summary>
        /// The text views are found only in OnCreate, which runs when the dialog is first shown or
        /// created. Calling either update method before that finds the fields still null.
        /// </summary>
        public void UpdateDetails(string value)
        {
            _detailsText.Text = value;
        }
        public void UpdateTitle(string value)
        {
            _titleText.Text = value;
        }
    }
}
