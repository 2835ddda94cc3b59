/*
 * Shows a help screen whose menu replaces existing items with its own, offered only while the view
 * is resumed. Choosing the settings action asks the hosting MainActivity to re-query activation
 * status on the main thread; any other item is left unhandled.
 */
#region

using System;
using AndroidX.Fragment.App;
using Xamarin.Essentials;

#endregion

namespace Pilot;

public class GoogleServicesProblemFragment : Fragment, AndroidX.Core.View.IMenuProvider
{
    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
    {
        // Binding to ViewLifecycleOwner removes the menu when the view pauses or is destroyed.
        Activity.AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
        return inflater.Inflate(Resource.Layout.fragment_how_it_works, container, false);
    }

    public void OnCreateMenu(Android.Views.IMenu menu, Android.Views.MenuInflater menuInflater)
    {
        menu?.Clear();
        menuInflater.Inflate(Resource.Menu.how_it_works, menu);
    }

    public bool OnMenuItemSelected(Android.Views.IMenuItem item)
    {
        if (Activity == null)
            return false;

        switch (item.ItemId)
        {
            case Resource.Id.action_goto_settings:
                // The re-query runs without being awaited here, so selection returns true at once.
                MainThread.BeginInvokeOnMainThread(async () => 
                {
                    await (Activity as MainActivity).ReQueryActivationStatusAsync();
                });
                break;

            default:
                return false;
        }

        return true;
    }
}
