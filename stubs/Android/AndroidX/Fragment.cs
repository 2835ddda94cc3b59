// Stand-in of the device: AndroidX fragments — Fragment with its lifecycle, FragmentActivity, and the
// FragmentManager with its transactions and back stack (commits posted to the main thread as in AndroidX).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.Lifecycle;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object, ILifecycleOwner, IViewModelStoreOwner
    {
        // Levels a fragment goes through (its state inside its manager).
        internal const int Initializing = 0, Attached = 1, Created = 2, ViewCreated = 3, Started = 4, Resumed = 5;

        private FragmentManager _childManager;
        private LifecycleOwner _viewOwner;
        private ViewModelStore _viewModelStore;
        private readonly AndroidX.Lifecycle.Lifecycle _lifecycle = new AndroidX.Lifecycle.Lifecycle();

        public Fragment() { }

        internal int Level { get; set; }
        internal FragmentManager Manager { get; set; }
        internal int BackStackNesting { get; set; }
        internal int ContainerId { get; set; }
        private FragmentActivity _host;

        // ---- lifecycle, overridden by the app ----
        /// <summary>Called first when the fragment is attached; the default also calls the obsolete OnAttach(Activity).</summary>
        public virtual void OnAttach(Android.Content.Context context)
        {
#pragma warning disable CS0618
            if (context is Android.App.Activity activity) OnAttach(activity);
#pragma warning restore CS0618
        }
        [Obsolete("deprecated")]
        public virtual void OnAttach(Android.App.Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }

        // ---- state the app reads ----
        public FragmentActivity Activity => _host;
        public Android.Content.Context Context => _host;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public FragmentManager ChildFragmentManager => _childManager ??= new FragmentManager(this);
        internal FragmentManager ChildManagerIfAny => _childManager;
        internal FragmentActivity Host { get => _host; set => _host = value; }
        public bool IsAdded => _host != null && Manager != null && Manager.IsAddedHere(this);
        /// <summary>
        /// Always false in this stub, since its transactions cannot detach; AndroidX returns true
        /// after FragmentTransaction.Detach.
        /// </summary>
        public bool IsDetached => false;
        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible;
        public bool HasOptionsMenu { get; set; }
        public Android.Content.Res.Resources Resources => RequireContext().Resources;

        public AndroidX.Lifecycle.Lifecycle Lifecycle => _lifecycle;

        /// <summary>The lifecycle of the fragment's view: from just before OnCreateView to OnDestroyView.</summary>
        public ILifecycleOwner ViewLifecycleOwner =>
            _viewOwner ?? throw new Java.Lang.IllegalStateException("Can't access the Fragment View's LifecycleOwner when the fragment has no view (before OnCreateView or after OnDestroyView)");
        internal LifecycleOwner ViewOwner { get => _viewOwner; set => _viewOwner = value; }

        /// <summary>
        /// Created at any time here; AndroidX throws IllegalStateException when the fragment is not
        /// attached to a FragmentManager.
        /// </summary>
        public ViewModelStore ViewModelStore => _viewModelStore ??= new ViewModelStore();
        internal void ClearViewModels() { _viewModelStore?.Clear(); _viewModelStore = null; }

        public FragmentActivity RequireActivity() => _host ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to an activity.");
        public Android.Content.Context RequireContext() => _host ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to a context.");
        public string GetString(int resId) => RequireContext().GetString(resId);

        public void StartActivity(Android.Content.Intent intent) => RequireActivity().StartActivity(intent);

        /// <summary>A launcher whose result comes back to the callback on the main thread.</summary>
        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(
            AndroidX.Activity.Result.Contract.ActivityResultContract contract,
            AndroidX.Activity.Result.IActivityResultCallback callback)
            => new AndroidX.Activity.Result.ActivityResultLauncher(() => RequireActivity(), contract, callback);

        public override string ToString() => $"{GetType().Name}{{{GetHashCode():x8}}}" + (Tag != null ? $" tag={Tag}" : string.Empty);
    }

    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        private FragmentManager _fragments;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this);

        /// <summary>The fragments follow the activity: created with it, started, resumed, paused, stopped, destroyed.</summary>
        internal override void OnStateChanged()
        {
            base.OnStateChanged();
            _fragments?.MoveAll();
        }

        /// <summary>Default Back: pops the fragment back stack, else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (_fragments != null && _fragments.BackStackEntryCount > 0 && !StateSaved)
                _fragments.PopBackStackImmediate();
            else
                base.OnBackPressed();
        }

        /// <summary>Fragment level allowed by the activity's state.</summary>
        internal int FragmentLevel => LifecycleState switch
        {
            Android.App.ActivityState.Created => Fragment.ViewCreated,
            Android.App.ActivityState.Started => Fragment.Started,
            Android.App.ActivityState.Resumed => Fragment.Resumed,
            _ => Fragment.Initializing,
        };
    }

    /// <summary>One entry of the back stack: a committed transaction that can be reversed.</summary>
    internal sealed class BackStackRecord
    {
        public BackStackRecord(FragmentTransaction transaction) { Transaction = transaction; }
        public FragmentTransaction Transaction { get; }
        public string Name => Transaction.BackStackName;
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly Fragment _parent;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<Fragment> _active = new List<Fragment>();
        private readonly List<BackStackRecord> _backStack = new List<BackStackRecord>();
        private readonly List<Action> _pending = new List<Action>();
        private bool _scheduled;
        private bool _executing;
        private int _nextIndex;

        internal FragmentManager(FragmentActivity activity) { _activity = activity; }
        internal FragmentManager(Fragment parent) { _parent = parent; }

        private FragmentActivity HostActivity => _activity ?? _parent.Host;
        private bool StateSaved => HostActivity?.StateSaved == true;
        private int HostLevel => _activity != null ? _activity.FragmentLevel : _parent.Level;

        /// <summary>The added fragments, in the order they were added.</summary>
        public IList<Fragment> Fragments => _added.ToList();
        public int BackStackEntryCount => _backStack.Count;
        public bool IsDestroyed => HostActivity?.IsDestroyed ?? true;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal bool IsAddedHere(Fragment f) => _added.Contains(f);

        /// <summary>The fragment in that container (or with that id): the added ones first, then those the back stack keeps.</summary>
        public Fragment FindFragmentById(int id) =>
            Enumerable.Reverse(_added).FirstOrDefault(f => f.ContainerId == id)
            ?? Enumerable.Reverse(_active).FirstOrDefault(f => f.ContainerId == id);

        public Fragment FindFragmentByTag(string tag) =>
            tag is null ? null
            : Enumerable.Reverse(_added).FirstOrDefault(f => f.Tag == tag)
              ?? Enumerable.Reverse(_active).FirstOrDefault(f => f.Tag == tag);

        /// <summary>Pops the top back stack entry later (posted).</summary>
        public void PopBackStack()
        {
            CheckStateLoss();
            Enqueue(() => PopOne());
        }

        /// <summary>Runs what is pending, then pops the top back stack entry now.</summary>
        public bool PopBackStackImmediate()
        {
            CheckStateLoss();
            ExecutePendingTransactions();
            return PopOne();
        }

        public bool ExecutePendingTransactions()
        {
            // A nested call gives false here; AndroidX throws IllegalStateException when
            // transactions are already executing.
            if (_executing) return false;
            bool any = false;
            _executing = true;
            try
            {
                while (_pending.Count > 0)
                {
                    var next = _pending[0];
                    _pending.RemoveAt(0);
                    next();
                    any = true;
                }
            }
            finally
            {
                _executing = false;
                // a transaction that threw (the app's lifecycle code) does not hold up the ones after it
                if (_pending.Count > 0) Schedule();
            }
            return any;
        }

        // ---- commits ----

        internal int Commit(FragmentTransaction t, bool allowStateLoss)
        {
            if (!allowStateLoss) CheckStateLoss();
            int index = t.AddToBackStackRequested ? _nextIndex++ : -1;
            Enqueue(() => Execute(t));
            return index;
        }

        private void CheckStateLoss()
        {
            if (StateSaved)
                throw new Java.Lang.IllegalStateException("Can not perform this action after onSaveInstanceState");
        }

        private void Enqueue(Action action)
        {
            _pending.Add(action);
            Schedule();
        }

        /// <summary>Runs the pending transactions on the main thread soon (once, however many are queued).</summary>
        private void Schedule()
        {
            if (_scheduled) return;
            _scheduled = true;
            StandIn.Device.Post(() =>
            {
                _scheduled = false;
                ExecutePendingTransactions();
            });
        }

        private void Execute(FragmentTransaction t)
        {
            bool keep = t.AddToBackStackRequested;
            foreach (var op in t.Ops)
            {
                op.Removed.Clear();
                switch (op.Kind)
                {
                    case OpKind.Add:
                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Replace:
                        foreach (var old in _added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList())
                        {
                            _added.Remove(old);
                            op.Removed.Add(old);
                        }
                        if (!_added.Contains(op.Fragment)) AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Remove:
                        if (_added.Remove(op.Fragment)) op.Removed.Add(op.Fragment);
                        break;
                }
                if (keep)
                {
                    if (op.Kind != OpKind.Remove) op.Fragment.BackStackNesting++;
                    foreach (var f in op.Removed) f.BackStackNesting++;
                }
            }
            if (keep) _backStack.Add(new BackStackRecord(t));
            MoveAll();
        }

        private bool PopOne()
        {
            if (_backStack.Count == 0) return false;
            var record = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(record.Transaction.Ops))
            {
                switch (op.Kind)
                {
                    case OpKind.Add:
                        _added.Remove(op.Fragment);
                        break;
                    case OpKind.Replace:
                        _added.Remove(op.Fragment);
                        foreach (var f in op.Removed) AddFragment(f, f.ContainerId, f.Tag);
                        break;
                    case OpKind.Remove:
                        foreach (var f in op.Removed) AddFragment(f, f.ContainerId, f.Tag);
                        break;
                }
                if (op.Kind != OpKind.Remove) op.Fragment.BackStackNesting--;
                foreach (var f in op.Removed) f.BackStackNesting--;
            }
            MoveAll();
            return true;
        }

        private void AddFragment(Fragment f, int containerId, string tag)
        {
            if (_added.Contains(f))
                throw new Java.Lang.IllegalStateException($"Fragment already added: {f}");
            if (f.Manager != null && f.Manager != this)
                throw new Java.Lang.IllegalStateException($"Fragment {f} is already attached to another FragmentManager");
            if (f.Tag != null && tag != null && f.Tag != tag)
                throw new Java.Lang.IllegalStateException($"Can't change tag of fragment {f}: was {f.Tag} now {tag}");
            f.Manager = this;
            // The container id is overwritten silently; AndroidX throws IllegalStateException when
            // a fragment's non-zero container id changes.
            f.ContainerId = containerId;
            f.Tag = tag ?? f.Tag;
            _added.Add(f);
            if (!_active.Contains(f)) _active.Add(f);
        }

        // ---- moving fragments through their lifecycle ----

        private int TargetOf(Fragment f, int cap)
        {
            int target;
            if (_added.Contains(f)) target = HostLevel;
            else if (f.BackStackNesting > 0) target = Math.Min(Fragment.Created, HostLevel);
            else target = Fragment.Initializing;
            return Math.Min(target, cap);
        }

        /// <summary>Brings every fragment of this manager to the level its host allows (at most cap): removals first, then additions.</summary>
        internal void MoveAll(int cap = Fragment.Resumed)
        {
            foreach (var f in Enumerable.Reverse(_active).ToList())
            {
                int target = TargetOf(f, cap);
                if (f.Level > target) MoveTo(f, target);
            }
            foreach (var f in _active.ToList())
            {
                int target = TargetOf(f, cap);
                if (f.Level < target) MoveTo(f, target);
            }
        }

        private void MoveTo(Fragment f, int target)
        {
            while (f.Level < target)
            {
                switch (f.Level)
                {
                    case Fragment.Initializing:
                        f.Host = HostActivity;
                        f.Level = Fragment.Attached;
                        f.OnAttach((Android.Content.Context)HostActivity);
                        break;
                    case Fragment.Attached:
                        // Saved state is never restored: OnCreate and OnCreateView always get null
                        // here, whereas AndroidX passes the saved Bundle after recreation.
                        f.OnCreate(null);
                        f.Level = Fragment.Created;
                        f.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created);
                        break;
                    case Fragment.Created:
                        CreateView(f);
                        f.Level = Fragment.ViewCreated;
                        break;
                    case Fragment.ViewCreated:
                        f.OnStart();
                        f.Level = Fragment.Started;
                        f.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started);
                        f.ViewOwner?.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started);
                        break;
                    case Fragment.Started:
                        f.OnResume();
                        f.Level = Fragment.Resumed;
                        f.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Resumed);
                        f.ViewOwner?.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Resumed);
                        break;
                }
                f.ChildManagerIfAny?.MoveAll();
            }
            while (f.Level > target)
            {
                f.ChildManagerIfAny?.MoveAll(f.Level - 1);
                switch (f.Level)
                {
                    case Fragment.Resumed:
                        f.ViewOwner?.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started);
                        f.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Started);
                        f.Level = Fragment.Started;
                        f.OnPause();
                        break;
                    case Fragment.Started:
                        f.ViewOwner?.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created);
                        f.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created);
                        f.Level = Fragment.ViewCreated;
                        f.OnStop();
                        break;
                    case Fragment.ViewCreated:
                        f.ViewOwner?.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Destroyed);
                        f.Level = Fragment.Created;
                        f.OnDestroyView();
                        if (f.View?.Parent is ViewGroup parent) parent.RemoveView(f.View);
                        f.View = null;
                        f.ViewOwner = null;
                        break;
                    case Fragment.Created:
                        f.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Destroyed);
                        f.Level = Fragment.Attached;
                        f.OnDestroy();
                        f.ClearViewModels();
                        break;
                    case Fragment.Attached:
                        f.Level = Fragment.Initializing;
                        f.OnDetach();
                        f.Host = null;
                        f.Manager = null;
                        _active.Remove(f);
                        break;
                }
            }
        }

        private void CreateView(Fragment f)
        {
            ViewGroup container = null;
            if (f.ContainerId != 0)
            {
                container = (_activity != null ? _activity.FindViewById(f.ContainerId) : _parent.View?.FindViewById(f.ContainerId)) as ViewGroup;
                if (container is null)
                    throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{f.ContainerId:x} for fragment {f}");
            }
            // When OnCreateView returns null, the view lifecycle owner stays set here, so
            // ViewLifecycleOwner still works and follows Started and Resumed; AndroidX clears it,
            // and ViewLifecycleOwner then throws.
            f.ViewOwner = new LifecycleOwner();
            var view = f.OnCreateView(LayoutInflater.From(HostActivity), container, null);
            if (view is null) return;
            f.View = view;
            container?.AddView(view);
            f.OnViewCreated(view, null);
            f.ViewOwner.Lifecycle.MoveTo(AndroidX.Lifecycle.Lifecycle.State.Created);
        }
    }

    /// <summary>
    /// Only add, replace and remove exist here; FragmentTransaction also offers hide, show, detach
    /// and attach.
    /// </summary>
    internal enum OpKind
    {
        Add,
        Replace,
        Remove,
    }

    internal sealed class FragmentOp
    {
        public OpKind Kind;
        public Fragment Fragment;
        public int ContainerId;
        public string Tag;
        public readonly List<Fragment> Removed = new List<Fragment>();
    }

    /// <summary>Changes to a fragment manager, applied together when committed.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        internal List<FragmentOp> Ops { get; } = new List<FragmentOp>();
        internal bool AddToBackStackRequested { get; private set; }
        internal string BackStackName { get; private set; }
        public bool IsEmpty => Ops.Count == 0;

        private FragmentTransaction Op(OpKind kind, int containerId, Fragment fragment, string tag)
        {
            if (fragment is null) throw new ArgumentNullException(nameof(fragment));
            Ops.Add(new FragmentOp { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op(OpKind.Add, containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(OpKind.Add, containerViewId, fragment, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Op(OpKind.Add, 0, fragment, tag);
        /// <summary>
        /// A zero container id is accepted here; AndroidX Replace throws IllegalArgumentException
        /// for it.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(OpKind.Replace, containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(OpKind.Replace, containerViewId, fragment, tag);
        public FragmentTransaction Remove(Fragment fragment) => Op(OpKind.Remove, fragment?.ContainerId ?? 0, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            AddToBackStackRequested = true;
            BackStackName = name;
            return this;
        }

        public int Commit() => Once(() => _manager.Commit(this, false));
        public int CommitAllowingStateLoss() => Once(() => _manager.Commit(this, true));

        private int Once(Func<int> commit)
        {
            if (_committed) throw new Java.Lang.IllegalStateException("commit already called");
            _committed = true;
            return commit();
        }
    }
}
