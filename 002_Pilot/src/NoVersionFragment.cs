/*
 * Shows the unsupported-version screen with the device's Android version filled in, and a refresh
 * menu item. The refresh item makes MainActivity query the activation status again.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Xamarin.Essentials;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Pilot;

public class NoVersionFragment : Fragment, IMenuProvider
{
    /// <summary>
    /// Filled in on every OnResume, not at creation.
    /// </summary>
    private TextView _androidVersionTextView;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
        View view = inflater.Inflate(Resource.Layout.noversion, container, false);
        _androidVersionTextView = view.FindViewById<TextView>(Resource.Id.androidVersionTextView);
        return view;
    }

    public override void OnResume()
    {
        base.OnResume();
        // Recomputed on every resume. When VersionString is null or blank, the numeric Version is
        // shown instead.
        string androidVersion = string.IsNullOrWhiteSpace(DeviceInfo.VersionString) ?
            DeviceInfo.Version.ToString() : DeviceInfo.VersionString;
        _androidVersionTextView.Text = androidVersion;
    }

    public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
    {
        if (menu != null)
            menu.Clear();
        menuInflater.Inflate(Resource.Menu.still_no_permissions_menu, menu);
    }

    public bool OnMenuItemSelected(IMenuItem item)
    {
        if (Activity == null)
            return false;
        if (item.ItemId != Resource.Id.refresh_menu_action)
            return false;
        // Posted to the main thread and not awaited, so the item is reported as handled before the
        // query finishes.
        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
        {
            await (Activity as MainActivity).ReQueryActivationStatusAsync();
        });
        return true;
    }
}
