/*
 * Styles a toolbar in one call. It sets the background resource, which defaults to the
 * satisfactory_ride color, and always sets the title. The subtitle is set only when it is
 * non-null, so otherwise the old one stays.
 */
using Android.Content.Res;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Pilot;

namespace Pilot.Logic
{
    public static class ToolbarExtensions
    {
        public static void SetAppearanceDetails(this Toolbar toolbar, string title, string subtitle, int background = Resource.Color.satisfactory_ride)
        {
            toolbar.SetBackgroundResource(background);
            toolbar.Title = title;
            if (subtitle != null)
                toolbar.Subtitle = subtitle;
        }
    }
}
