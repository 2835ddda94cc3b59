// Stand-in of the device: Android.Views.View, the base of every view — its state, events, listeners and touch handling.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.Animations;

namespace Android.Views
{
    public interface IViewParent : Java.Lang.IJavaObject
    {
        IViewParent Parent { get; }
    }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private IOnClickListener _clickListener;
        private IOnTouchListener _touchListener;
        private Drawable _background;
        private float _x;

        public View(Context context)
        {
            Context = context;
        }

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public virtual int Id { get; set; } = NoId;

        /// <summary>The id's name as written in the layout (@+id/name), for the screen and the device input.</summary>
        internal string IdName { get; set; }

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent is View p) v = p;
                return v;
            }
        }

        public virtual ViewStates Visibility { get; set; } = ViewStates.Visible;
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual bool Clickable { get; set; }
        public virtual bool Focusable { get; set; } = true;
        public bool IsFocused { get; private set; }
        public Java.Lang.Object Tag { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public float Alpha { get; set; } = 1f;

        /// <summary>The layout's android:layout_gravity (drawers use it to find the drawer child).</summary>
        internal string LayoutGravity { get; set; }

        /// <summary>A plausible size of the view on a 1080 px wide phone (no layout pass here).</summary>
        public int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 1080;
        public int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 160;

        public float TranslationX { get; set; }
        public float GetX() => _x + TranslationX;
        public void SetX(float x) { _x = x - TranslationX; }

        public Drawable Background
        {
            get => _background;
            set => _background = value;
        }

        /// <summary>The window the view is in; the same token stands for every window here.</summary>
        public Android.OS.IBinder WindowToken => WindowTokenBinder.Instance;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        public void SetOnClickListener(IOnClickListener l) => _clickListener = l;
        public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        public virtual View FindViewById(int id) => id != NoId && Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual void SetBackgroundColor(Color color) => _background = new ColorDrawable(color);

        /// <summary>A colour or drawable resource of the app (or the framework) as the background.</summary>
        public virtual void SetBackgroundResource(int resid)
        {
            _background = resid == 0 ? null : Android.Content.Res.Resources.App.GetDrawable(resid, null);
        }

        public void RequestFocus() { if (Focusable) { ClearFocusAll(RootView); IsFocused = true; } }
        public virtual void ClearFocus() => ClearFocusAll(this);

        private static void ClearFocusAll(View v)
        {
            v.IsFocused = false;
            if (v is ViewGroup g) foreach (var c in g.Children) ClearFocusAll(c);
        }

        // ---- animations ----

        public Animation Animation { get; private set; }

        public void StartAnimation(Animation animation)
        {
            Animation = animation;
            animation?.Start(this);
        }

        private ViewPropertyAnimator _animator;
        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        // ---- clicks and touches (device input comes in here) ----

        internal virtual bool HasClickHandlers => Click != null || _clickListener != null || Clickable;
        internal bool HasLongClickHandlers => LongClick != null;
        internal bool HasTouchHandlers => Touch != null || _touchListener != null;

        public virtual bool PerformClick()
        {
            var listener = _clickListener;
            var handlers = Click;
            listener?.OnClick(this);
            handlers?.Invoke(this, EventArgs.Empty);
            return listener != null || handlers != null;
        }

        public virtual bool PerformLongClick()
        {
            var handlers = LongClick;
            if (handlers == null) return false;
            var args = new LongClickEventArgs(true);
            handlers(this, args);
            return args.Handled;
        }

        private bool _pressed;
        private bool _longPressed;

        /// <summary>A touch event as the device delivers it: the touch listener first, then the view's own handling (a click on Up).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && _touchListener != null && _touchListener.OnTouch(this, e)) return true;
            var touch = Touch;
            if (Enabled && touch != null)
            {
                var args = new TouchEventArgs(true, e);
                touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            var clickable = HasClickHandlers || HasLongClickHandlers;
            if (!Enabled) return clickable;
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    _pressed = true;
                    _longPressed = false;
                    break;
                case MotionEventActions.Up:
                    if (_pressed && !_longPressed && HasClickHandlers) PerformClick();
                    _pressed = false;
                    break;
                case MotionEventActions.Cancel:
                    _pressed = false;
                    break;
            }
            return clickable;
        }

        /// <summary>The finger stayed down long enough for a long press.</summary>
        internal void LongPressTimeout()
        {
            if (_pressed && Enabled && PerformLongClick()) _longPressed = true;
        }

        // ---- layout attributes (LayoutInflater) ----

        /// <summary>One attribute of the view's element in a layout file (local name, value as written); false when not known.</summary>
        internal virtual bool ApplyAttribute(string name, string value)
        {
            switch (name)
            {
                case "visibility":
                    Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                    return true;
                case "enabled":
                    Enabled = value != "false";
                    return true;
                case "selected":
                    Selected = value == "true";
                    return true;
                case "clickable":
                    Clickable = value == "true";
                    return true;
                case "focusable":
                    Focusable = value != "false";
                    return true;
                case "layout_gravity":
                    LayoutGravity = value;
                    return true;
                case "tag":
                    Tag = new Java.Lang.String(Android.Content.Res.ResourceTable.Text(value));
                    return true;
                case "background":
                    if (value.StartsWith("#", StringComparison.Ordinal))
                        _background = new ColorDrawable(new Color(Android.Content.Res.ResourceTable.ResolveColorValue(value, 0)));
                    else if (Android.Content.Res.ResourceTable.Reference(value) is int res)
                        _background = Android.Content.Res.Resources.App.GetDrawable(res, null);
                    return true;
            }
            return false;
        }

        // ---- what the screen shows of this view (StandIn.Screen) ----

        /// <summary>The name the screen gives the view (its C# type name).</summary>
        internal virtual string ScreenTypeName => GetType().Name;

        /// <summary>The text the view shows, if any.</summary>
        internal virtual string ScreenText => null;

        /// <summary>State marks: [disabled], [selected], colours the app set…</summary>
        internal virtual void ScreenMarks(List<string> marks)
        {
            if (!Enabled) marks.Add("disabled");
            if (Selected) marks.Add("selected");
            if (_background != null && _background.ScreenName != null) marks.Add("bg " + _background.ScreenName);
            if (_x + TranslationX != 0) marks.Add($"x {GetX():0}");
        }

        /// <summary>Prints what the view holds below its own line (children, rows, menus).</summary>
        internal virtual void ScreenChildren(StandIn.ScreenWriter w, int depth)
        {
        }

        /// <summary>Views shown below this one, for the device input (children, rows, headers).</summary>
        internal virtual IEnumerable<View> ShownChildren => Array.Empty<View>();

        public override string ToString() => GetType().Name + (IdName != null ? " " + IdName : "");

        // ---- nested types of the bindings ----

        public interface IOnClickListener : Java.Lang.IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : Java.Lang.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        private sealed class WindowTokenBinder : Java.Lang.Object, Android.OS.IBinder
        {
            public static readonly WindowTokenBinder Instance = new WindowTokenBinder();
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        Top = 48,
        Bottom = 80,
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17,
        Start = 8388611,
        End = 8388613,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    /// <summary>A layout file could not be turned into views.</summary>
    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
}
