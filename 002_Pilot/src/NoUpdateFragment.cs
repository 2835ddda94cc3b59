/*
 * Shows the no-update screen with a refresh menu item. The refresh item makes MainActivity query
 * the activation status again, which can replace this screen.
 */
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Pilot;

public class NoUpdateFragment : Fragment, IMenuProvider
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
        View view = inflater.Inflate(Resource.Layout.noupdate, container, false);
        return view;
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
        // Posted to the main thread and not awaited, so true is returned before the query
        // completes.
        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
        {
            await (Activity as MainActivity).ReQueryActivationStatusAsync();
        });
        return true;
    }
}
