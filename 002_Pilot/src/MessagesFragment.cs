/*
 * Lists saved dispatch announcements and gives access to the dispatch communication screen, whose
 * button shows the unread count from the activity state. Each OnStart rebuilds the list from
 * MainActivity.State, filtered by the optional peek window and sorted newest first, and then
 * redraws the button. Tapping a row opens MessageFragment with the matching announcement. Tapping
 * the button opens DispatchCommunicationFragment; both are pushed on the back stack so back
 * returns here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Pilot.Logic.Converters;
using Pilot.Logic.Models;
using Pilot.Services;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pilot;

public class MessagesFragment : Fragment, IMenuProvider
{
    private Toolbar _toolbar;
    private ListView _listView;
    /// <summary>
    /// Holds the announcements in the same order as the adapter rows, so a tapped row position
    /// indexes into it. It is empty when only the placeholder row is shown.
    /// </summary>
    private List<SavedMessage> _savedMessages = new();
    private Button _dispatchCommunicationButton;
    private DispatchAnouncementsStore _anouncementsStore;
    private MainActivity _mainActivity;

    private MainActivity MainActivity => _mainActivity ??= Activity as MainActivity;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        Activity.AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
        View view = inflater.Inflate(Resource.Layout.messages, container, false);
        _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbarx);
        _dispatchCommunicationButton = view.FindViewById<Button>(Resource.Id.button_dispatchCommunication);
        _listView = view.FindViewById<ListView>(Resource.Id.listView);
        _toolbar.Title = "Comunicare dispecerat";
        _anouncementsStore = new DispatchAnouncementsStore();

        _dispatchCommunicationButton.Click += (_, args) =>
        {
            FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
            transaction.AddToBackStack(null);
            transaction.Replace(Resource.Id.fragmentContainer, new DispatchCommunicationFragment());
            transaction.Commit();
        };

        _listView.ItemClick += (o, args) =>
        {
            try
            {
                // With no announcements the only row is the placeholder, so ElementAt throws on
                // the empty list and the catch only logs it.
                SavedMessage savedMessage = _savedMessages.ElementAt(args.Position);
                FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                transaction.AddToBackStack(null);
                // The announcement is handed over through the property, which MessageFragment
                // needs set before it starts.
                transaction.Replace(Resource.Id.fragmentContainer, new MessageFragment() { SavedMessage = savedMessage });
                transaction.Commit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        };

        return view;
    }

    public void RenderMessages()
    {
        // Counts as zero when State is unavailable. For example, 1 gives "1 MESAJ NECITIT", 3
        // gives "3 MESAJE NECITITE", and 0 restores the normal colour and label.
        int unreadDispatchMessages = MainActivity.State?.UnreadDispatchMessages ?? 0;
        if (unreadDispatchMessages > 0)
        {
            _dispatchCommunicationButton.SetBackgroundResource(Resource.Color.error);
            _dispatchCommunicationButton.Text = unreadDispatchMessages == 1 ?
                $"{unreadDispatchMessages} MESAJ NECITIT" :
                $"{unreadDispatchMessages} MESAJE NECITITE";
        }
        else
        {
            _dispatchCommunicationButton.SetBackgroundResource(Resource.Color.primaryColor);
            _dispatchCommunicationButton.Text = "MESAJE DISPECERAT";
        }
    }

    private void RefreshAdapter()
    {
        // Without a peek window every announcement is listed. With one, unread items stay, and
        // read items stay until ReadTimeStamp plus the window passes: read at 12:00 with a 10
        // minute window, an item shows until 12:10. Both lists are sorted newest Timestamp first.
        _savedMessages = MainActivity.State.TimeSpanPeekDispatchAnouncementsAfterReading == null ?
            MainActivity?.State?.DispatchAnouncements.OrderByDescending(sa => sa.Timestamp).ToList() ?? new List<SavedMessage>() :
            MainActivity?.State?.DispatchAnouncements.Where(sa => !sa.Read || (sa.Read && sa.ReadTimeStamp.Add(MainActivity.State.TimeSpanPeekDispatchAnouncementsAfterReading.Value) >= DateTime.Now)).OrderByDescending(sa => sa.Timestamp).ToList() ?? new List<SavedMessage>();

        // An empty list becomes a single placeholder row, so the ListView is never blank.
        List<string> adapterData = _savedMessages.Count != 0 ?
            _savedMessages.Select(x => SavedMessageConverter.GetStringRepresentation(x)).ToList() :
            new List<string>() { "Nu există niciun anunț salvat de la activare" };

        _listView.Adapter = new ArrayAdapter<string>(Activity.ApplicationContext, Android.Resource.Layout.SimpleListItem1, adapterData);
    }

    public void RefreshAnouncements()
    {
        RefreshAdapter();
    }

    public void HideKeyboard()
    {
        FragmentActivity activity = Activity;
        // Returns when no input service is available. The activity is then assumed to be an
        // AppCompatActivity.
        if (activity.GetSystemService(Context.InputMethodService) is not InputMethodManager inputManager)
            return;
        AppCompatActivity appCompatActivity = (AppCompatActivity)activity;
        var binder = appCompatActivity.CurrentFocus?.WindowToken;
        // Nothing needs hiding when no view holds focus.
        if (binder != null)
        {
            inputManager.HideSoftInputFromWindow(binder, 0);
            appCompatActivity.Window?.DecorView?.ClearFocus();
        }
    }

    public override void OnStart()
    {
        base.OnStart();
        // Runs each time the screen returns, so the list reflects reads made in MessageFragment
        // and the peek window is checked against the current time.
        HideKeyboard();
        _toolbar.Subtitle = string.Empty;
        RefreshAdapter();
        RenderMessages();
    }

    public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
    {
        if (menu != null)
            menu.Clear();
        menuInflater.Inflate(Resource.Menu.activation_menu, menu);
    }

    public bool OnMenuItemSelected(IMenuItem item)
    {
        if (Activity == null)
            return false;
        if (item.ItemId != Resource.Id.menu_action_back)
            return false;
        _toolbar.SetTitle(Resource.String.app_name);
        Activity.SupportFragmentManager.PopBackStack();
        return true;
    }
}
