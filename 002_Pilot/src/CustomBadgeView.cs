/*
 * A RelativeLayout that inflates an icon with a count badge into itself. SetBadgeCount shows a
 * positive count as text. For zero or a negative count it hides the badge and gives the icon new
 * wrap-content layout parameters with a right margin.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Content.Res;
using AndroidX.AppCompat.Widget;
using Evnolio.Pilot;
namespace Pilot
{
    public class CustomBadgeView : RelativeLayout
    {
        private ImageView _icon;
        private TextView _badgeCount;

        /// <summary>
        /// This constructor is used by the runtime to wrap an existing Java view. It skips
        /// Initialize, so _icon and _badgeCount stay unset on this path.
        /// </summary>
        protected CustomBadgeView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public CustomBadgeView(Context context) : base(context)
        {
           Initialize(context);
        }

        private void Initialize(Context context, IAttributeSet attrs = null)
        {
            var inflator = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflator.Inflate(Resource.Layout.CustomBadgeLayout, this, true);

            _icon = FindViewById<ImageView>(Resource.Id.icon);
            _badgeCount = FindViewById<TextView>(Resource.Id.badgecount);
        }

        /// <summary>
        /// Example: SetBadgeCount(3) shows "3", and SetBadgeCount(0) or SetBadgeCount(-1) hides the
        /// badge.
        /// </summary>
        public void SetBadgeCount(int count)
        {
            if (count > 0)
            {
                _badgeCount.Visibility = ViewStates.Visible;
                _badgeCount.Text = count.ToString();
            }
            else
            {
                // The positive branch never puts back the icon's earlier parameters. After a count
                // of zero, the icon keeps this 10-pixel right margin even when the count later
                // rises.
                var iconLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                iconLayoutParams.SetMargins(0, 0, 10, 0);
                _icon.LayoutParameters = iconLayoutParams;
                _badgeCount.Visibility = ViewStates.Gone;
            }
        }
    }
}
