// Stand-in of the device: AndroidX ComponentActivity (lifecycle owner, view model store, the options-menu
// host with its menu providers) and the activity result API.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Lifecycle;

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity, ILifecycleOwner, IViewModelStoreOwner
    {
        private readonly AndroidX.Lifecycle.Lifecycle _lifecycle = new AndroidX.Lifecycle.Lifecycle();
        private ViewModelStore _viewModelStore;
        private readonly List<MenuProviderEntry> _menuProviders = new List<MenuProviderEntry>();
        private bool _menuRebuildPosted;

        public ComponentActivity() { }

        public AndroidX.Lifecycle.Lifecycle Lifecycle => _lifecycle;
        public ViewModelStore ViewModelStore => _viewModelStore ??= new ViewModelStore();

        internal override void OnStateChanged()
        {
            base.OnStateChanged();
            switch (LifecycleState)
            {
                case Android.App.ActivityState.Created: _lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created); break;
                case Android.App.ActivityState.Started: _lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started); break;
                case Android.App.ActivityState.Resumed:
                    _lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Resumed);
                    if (OptionsMenu is null) InvalidateMenu();   // the menu is first built when the activity is shown
                    break;
                case Android.App.ActivityState.Destroyed:
                    _lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Destroyed);
                    // Cleared on every destroy here, whereas Android's ComponentActivity keeps the
                    // store across a configuration change.
                    _viewModelStore?.Clear();
                    break;
            }
        }

        // ---- options menu host ----

        private sealed class MenuProviderEntry
        {
            public IMenuProvider Provider;
            public AndroidX.Lifecycle.Lifecycle Owner;
            public AndroidX.Lifecycle.Lifecycle.State MinState;
            public Action<AndroidX.Lifecycle.Lifecycle> Observer;
            public bool Active => Owner is null || Owner.CurrentState.IsAtLeast(MinState);
        }

        /// <summary>The options menu shown by the toolbar (rebuilt from the active providers when invalidated).</summary>
        internal IMenu OptionsMenu { get; private set; }

        /// <summary>A provider active while the owner is at least in state, removed when the owner is destroyed.</summary>
        public void AddMenuProvider(IMenuProvider provider, ILifecycleOwner owner, AndroidX.Lifecycle.Lifecycle.State state) => Add(provider, owner, state);

        private void Add(IMenuProvider provider, ILifecycleOwner owner, AndroidX.Lifecycle.Lifecycle.State state)
        {
            var lifecycle = owner?.Lifecycle;
            if (lifecycle != null && lifecycle.CurrentState == AndroidX.Lifecycle.Lifecycle.State.Destroyed) return;
            RemoveMenuProvider(provider);
            var entry = new MenuProviderEntry { Provider = provider, Owner = lifecycle, MinState = state };
            if (lifecycle != null)
            {
                bool wasActive = entry.Active;
                entry.Observer = l =>
                {
                    if (l.CurrentState == AndroidX.Lifecycle.Lifecycle.State.Destroyed)
                    {
                        RemoveMenuProvider(provider);
                        return;
                    }
                    if (entry.Active != wasActive)
                    {
                        wasActive = entry.Active;
                        InvalidateMenu();
                    }
                };
                lifecycle.Changed += entry.Observer;
            }
            _menuProviders.Add(entry);
            if (entry.Active) InvalidateMenu();
        }

        public void RemoveMenuProvider(IMenuProvider provider)
        {
            foreach (var entry in _menuProviders.Where(e => e.Provider == provider).ToList())
            {
                if (entry.Observer != null) entry.Owner.Changed -= entry.Observer;
                _menuProviders.Remove(entry);
                if (entry.Active) InvalidateMenu();
            }
        }

        /// <summary>Rebuilds the options menu (posted, once however often it is asked).</summary>
        public void InvalidateMenu()
        {
            if (_menuRebuildPosted) return;
            _menuRebuildPosted = true;
            StandIn.Device.Post(RebuildMenu);
        }

        public override void InvalidateOptionsMenu() => InvalidateMenu();

        private void RebuildMenu()
        {
            _menuRebuildPosted = false;
            if (IsDestroyed) return;
            OptionsMenu ??= StandIn.Device.CreateMenu(this);
            OptionsMenu.Clear();
            var active = _menuProviders.Where(e => e.Active).Select(e => e.Provider).ToList();
            var inflater = MenuInflater;
            foreach (var provider in active) provider.OnCreateMenu(OptionsMenu, inflater);
            foreach (var provider in active) provider.OnPrepareMenu(OptionsMenu);
        }

        /// <summary>An options-menu item was tapped: the active providers are asked in order until one handles it.</summary>
        internal bool PerformOptionsItem(IMenuItem item)
        {
            foreach (var entry in _menuProviders.Where(e => e.Active).ToList())
            {
                if (entry.Provider.OnMenuItemSelected(item)) return true;
            }
            return false;
        }
    }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback : Java.Lang.IJavaObject
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    /// <summary>What another activity returned: the result code and its data.</summary>
    public class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Android.Content.Intent data) { ResultCode = resultCode; Data = data; }
        public int ResultCode { get; }
        public Android.Content.Intent Data { get; }
        public override string ToString() => $"ActivityResult{{resultCode={ResultCode}, data={Data}}}";
    }

    /// <summary>Starts the contract's activity; the other app returns at once without a result (RESULT_CANCELED), delivered posted.</summary>
    public class ActivityResultLauncher : Java.Lang.Object
    {
        private readonly Func<Android.App.Activity> _host;
        private readonly Contract.ActivityResultContract _contract;
        private readonly IActivityResultCallback _callback;

        internal ActivityResultLauncher(Func<Android.App.Activity> host, Contract.ActivityResultContract contract, IActivityResultCallback callback)
        {
            _host = host;
            _contract = contract;
            _callback = callback;
        }

        public void Launch(Java.Lang.Object input)
        {
            var activity = _host();
            var intent = _contract.CreateIntent(activity, input);
            activity.StartActivity(intent);
            // The result is posted whatever the host's lifecycle state, whereas AndroidX holds a
            // result back until the host is at least started.
            StandIn.Device.Post(() => _callback?.OnActivityResult(_contract.ParseResult((int)Android.App.Result.Canceled, null)));
        }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object
    {
        public abstract Android.Content.Intent CreateIntent(Android.Content.Context context, Java.Lang.Object input);
        public abstract Java.Lang.Object ParseResult(int resultCode, Android.Content.Intent intent);
    }

    public static class ActivityResultContracts
    {
        /// <summary>Input: the Intent to start; output: an ActivityResult.</summary>
        public class StartActivityForResult : ActivityResultContract
        {
            public override Android.Content.Intent CreateIntent(Android.Content.Context context, Java.Lang.Object input) => (Android.Content.Intent)input;
            public override Java.Lang.Object ParseResult(int resultCode, Android.Content.Intent intent) => new ActivityResult(resultCode, intent);
        }
    }
}
