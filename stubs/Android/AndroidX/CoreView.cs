// Stand-in of the device: AndroidX.Core.View — IMenuProvider (options menus of fragments and activities) and the accessibility namespace the app imports.
using Android.Views;

namespace AndroidX.Core.View
{
    /// <summary>Adds items to the host's options menu and handles their taps.</summary>
    public interface IMenuProvider : Java.Lang.IJavaObject
    {
        void OnCreateMenu(IMenu menu, MenuInflater menuInflater);

        bool OnMenuItemSelected(IMenuItem menuItem);

        void OnPrepareMenu(IMenu menu)
        {
        }

        void OnMenuClosed(IMenu menu)
        {
        }
    }
}

namespace AndroidX.Core.View.Accessibility
{
    /// <summary>Accessibility information of a view (only the namespace is used by the app).</summary>
    public class AccessibilityNodeInfoCompat : Java.Lang.Object
    {
        internal AccessibilityNodeInfoCompat()
        {
        }
    }
}
