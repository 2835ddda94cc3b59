/*
 * Shows the no-connection screen under a retitled shared toolbar and offers a refresh item. The
 * refresh item asks MainActivity to query the activation status again. The toolbar title is put
 * back to the app name when the fragment detaches.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot;

public class NoConnectionFragment : Fragment, IMenuProvider
{
    private Toolbar _toolbar;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
        _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
        _toolbar.Title = "Fãrã conexiune";
        _toolbar.Subtitle = string.Empty;
        View view = inflater.Inflate(Resource.Layout.noconnection, container, false);
        return view;
    }

    public override void OnDetach()
    {
        // The null check covers a detach before OnCreateView has found the toolbar.
        base.OnDetach();
        _toolbar?.SetTitle(Resource.String.app_name);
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
