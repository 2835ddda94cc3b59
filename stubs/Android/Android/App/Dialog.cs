// Stand-in of the device: Android.App.Dialog — a window above the activity (Device.AddWindow "dialog"), created on first Show.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _created;
        private readonly DialogWindowView _root;

        public Dialog(Context context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            _root = new DialogWindowView(context, this);
        }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// featureId is ignored, and true is returned whenever no content has been set; on Android
        /// the window returns whether it supports the feature.
        /// </summary>
        public bool RequestWindowFeature(int featureId)
        {
            if (_root.ChildCount > 0) throw new Java.Lang.RuntimeException("requestFeature() must be called before adding content");
            return true;
        }

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetContentView(int layoutResID)
        {
            _root.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, _root, true);
        }

        public void SetContentView(View view)
        {
            _root.RemoveAllViews();
            if (view.Parent is ViewGroup p) p.RemoveView(view);
            _root.AddView(view);
        }

        public View FindViewById(int id) => _root.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>Creates the dialog (OnCreate) the first time, then puts its window on the screen.</summary>
        public virtual void Show()
        {
            if (IsShowing) return;
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            OnStart();
            IsShowing = true;
            StandIn.Device.AddWindow(_root, "dialog", () =>
            {
                if (!Cancelable) return true;
                Cancel();
                return true;
            });
            StandIn.Device.Report("dialog", "shows " + ReportText);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>What the device output says about the dialog: its title and message, else its class.</summary>
        internal virtual string ReportText => GetType().Name;

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            StandIn.Device.RemoveWindow(_root);
            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// CancelEvent and DismissEvent fire synchronously here, and Cancel does nothing once the
        /// dialog is dismissed; Android's Dialog delivers its cancel and dismiss listeners through
        /// posted messages.
        /// </summary>
        public virtual void Cancel()
        {
            if (!IsShowing) return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>The root view of a dialog's window.</summary>
        internal sealed class DialogWindowView : Android.Widget.FrameLayout
        {
            public DialogWindowView(Context context, Dialog dialog) : base(context)
            {
                Dialog = dialog;
            }

            public Dialog Dialog { get; }

            internal override string ScreenTypeName => Dialog.GetType().Name;
        }
    }
}

namespace Android.Content
{
    public interface IDialogInterface : Java.Lang.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    /// <summary>Which dialog button was pressed.</summary>
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
