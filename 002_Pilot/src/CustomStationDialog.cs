/*
 * Shows a dialog without a window title, holding a title line, a detail text and an optional close
 * button that dismisses it. The views are looked up in OnCreate, which runs when the dialog is
 * first shown. UpdateText and UpdateTitle can only be called after that, because before it their
 * fields are still null.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Pilot.Logic.Models;

namespace Pilot
{
    public class CustomStationDialog : Dialog
    {
        private TextView _detailsText;
        private TextView _titleText;

        public CustomStationDialog(Activity activity)
            : base(activity)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.custom_station_dialog);
            _detailsText = FindViewById<TextView>(Resource.Id.transition_text);
            _titleText = FindViewById<TextView>(Resource.Id.title);
            var closeButton = (Button)FindViewById(Resource.Id.close_button);
            if (closeButton != null)
                closeButton.Click += (e, a) => Dismiss();
            
        }

        public void UpdateText(string value)
        {
            _detailsText.Text = value;
        }

        public void UpdateTitle(string value) => _titleText.Text = value;
    }
}
