// Stand-in of the device: AndroidX.Lifecycle — lifecycles and their owners, view models kept per owner.
using System;
using System.Collections.Generic;

namespace AndroidX.Lifecycle
{
    /// <summary>The lifecycle of an activity, a fragment or a fragment's view.</summary>
    public class Lifecycle : Java.Lang.Object
    {
        private State _current = State.Initialized;

        internal Lifecycle() { }

        public virtual State CurrentState => _current;

        /// <summary>Raised after the state changed (the stand-in's observers: menu providers).</summary>
        internal event Action<Lifecycle> Changed;

        internal void MoveTo(State state)
        {
            if (_current == state || _current == State.Destroyed) return;
            _current = state;
            Changed?.Invoke(this);
        }

        public sealed class State : Java.Lang.Object, IComparable<State>
        {
            public static readonly State Destroyed = new State(0, "DESTROYED");
            public static readonly State Initialized = new State(1, "INITIALIZED");
            public static readonly State Created = new State(2, "CREATED");
            public static readonly State Started = new State(3, "STARTED");
            public static readonly State Resumed = new State(4, "RESUMED");

            private readonly int _order;
            private readonly string _name;

            private State(int order, string name) { _order = order; _name = name; }

            public bool IsAtLeast(State state) => _order >= state._order;
            public int CompareTo(State other) => _order.CompareTo(other._order);
            public override string ToString() => _name;
            public override bool Equals(object obj) => ReferenceEquals(this, obj);
            public override int GetHashCode() => _order;
        }
    }

    public interface ILifecycleOwner : Java.Lang.IJavaObject
    {
        Lifecycle Lifecycle { get; }
    }

    /// <summary>A lifecycle owner of the stand-in's own (a fragment's view).</summary>
    internal sealed class LifecycleOwner : Java.Lang.Object, ILifecycleOwner
    {
        public Lifecycle Lifecycle { get; } = new Lifecycle();
    }

    public abstract class ViewModel : Java.Lang.Object
    {
        protected ViewModel() { }

        /// <summary>Called when the owner is gone for good.</summary>
        protected virtual void OnCleared() { }

        internal void Clear() => OnCleared();
    }

    public class ViewModelStore : Java.Lang.Object
    {
        private readonly Dictionary<string, ViewModel> _models = new Dictionary<string, ViewModel>();

        internal ViewModel Get(string key) => _models.TryGetValue(key, out var model) ? model : null;
        /// <summary>
        /// Overwrites any model already stored under the key without calling its OnCleared, unlike
        /// AndroidX, which clears the model it replaces.
        /// </summary>
        internal void Put(string key, ViewModel model) => _models[key] = model;

        public void Clear()
        {
            foreach (var model in _models.Values) model.Clear();
            _models.Clear();
        }
    }

    public interface IViewModelStoreOwner : Java.Lang.IJavaObject
    {
        ViewModelStore ViewModelStore { get; }
    }

    /// <summary>Gives the owner's view model of a class: created once, then the same instance every time.</summary>
    public class ViewModelProvider : Java.Lang.Object
    {
        private readonly ViewModelStore _store;

        public ViewModelProvider(IViewModelStoreOwner owner)
        {
            _store = owner?.ViewModelStore ?? throw new ArgumentNullException(nameof(owner));
        }

        public virtual ViewModel Get(Java.Lang.Class modelClass)
        {
            var type = modelClass.Type;
            string key = "androidx.lifecycle.ViewModelProvider.DefaultKey:" + type.FullName;
            var model = _store.Get(key);
            if (model is null || !type.IsInstanceOfType(model))
            {
                // Always uses the parameterless constructor, since this stub has no factory,
                // whereas AndroidX uses the owner's default factory, which can also build view
                // models that take an Application.
                model = (ViewModel)Activator.CreateInstance(type);
                _store.Put(key, model);
            }
            return model;
        }
    }
}
