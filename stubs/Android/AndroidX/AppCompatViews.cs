// Stand-in of the device: AndroidX AppCompat views — Toolbar, ActionBar (wrapping the toolbar), ActionBarDrawerToggle,
// AppCompatDialog and AlertDialog with its Builder, AppCompatResources.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The app bar: title, subtitle, background; as the activity's action bar it shows the options menu.</summary>
    public class Toolbar : ViewGroup
    {
        private string _title, _subtitle;

        public Toolbar(Context context) : base(context)
        {
        }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public string Subtitle
        {
            get => _subtitle;
            set => _subtitle = value;
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => _title == null ? null : new Java.Lang.String(_title);
            set => _title = value?.ToString();
        }

        public Java.Lang.ICharSequence SubtitleFormatted
        {
            get => _subtitle == null ? null : new Java.Lang.String(_subtitle);
            set => _subtitle = value?.ToString();
        }

        public void SetTitle(int resId) => _title = Context.Resources.GetString(resId);
        public void SetSubtitle(int resId) => _subtitle = Context.Resources.GetString(resId);

        /// <summary>The drawer toggle shown as the navigation button (ActionBarDrawerToggle.SyncState).</summary>
        internal AndroidX.AppCompat.App.ActionBarDrawerToggle DrawerToggle { get; set; }

        internal override string ScreenText => _subtitle is null or "" ? _title : _title + " — " + _subtitle;

        internal override void ScreenMarks(List<string> marks)
        {
            if (DrawerToggle != null) marks.Add("☰");
            base.ScreenMarks(marks);
        }

        internal override bool ApplyAttribute(string name, string value)
        {
            switch (name)
            {
                case "title":
                    _title = Android.Content.Res.ResourceTable.Text(value);
                    return true;
                case "subtitle":
                    _subtitle = Android.Content.Res.ResourceTable.Text(value);
                    return true;
            }
            return base.ApplyAttribute(name, value);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>The activity's action bar, here always a toolbar set by SetSupportActionBar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        public string Subtitle
        {
            get => Toolbar.Subtitle;
            set => Toolbar.Subtitle = value;
        }

        public void SetTitle(int resId) => Toolbar.SetTitle(resId);
        public void SetSubtitle(int resId) => Toolbar.SetSubtitle(resId);

        /// <summary>Hides the toolbar (it leaves the screen).</summary>
        public void Hide() => Toolbar.Visibility = ViewStates.Gone;
        public void Show() => Toolbar.Visibility = ViewStates.Visible;
        public bool IsShowing => Toolbar.Visibility == ViewStates.Visible;
    }

    /// <summary>Ties a drawer to the toolbar's navigation button (☰).</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout _drawer;
        private readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;

        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout,
            AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawer = drawerLayout;
            _toolbar = toolbar;
            OpenDescription = activity.Resources.GetString(openDrawerContentDescRes);
            CloseDescription = activity.Resources.GetString(closeDrawerContentDescRes);
        }

        internal string OpenDescription { get; }
        internal string CloseDescription { get; }

        /// <summary>Shows the toggle on the toolbar.</summary>
        public void SyncState()
        {
            // This is the only place the toggle is attached to the toolbar. Android's
            // ActionBarDrawerToggle wires the toolbar's navigation click in its constructor, and
            // its SyncState also sets the indicator from the drawer's open state.
            if (_toolbar != null) _toolbar.DrawerToggle = this;
        }

        /// <summary>The navigation button was tapped: opens or closes the drawer.</summary>
        internal void Toggle()
        {
            if (_drawer == null) return;
            // Drawer lock modes are not checked here, whereas Android's toggle leaves a locked
            // drawer as it is.
            if (_drawer.IsDrawerOpen((int)GravityFlags.Start)) _drawer.CloseDrawer((int)GravityFlags.Start);
            else _drawer.OpenDrawer((int)GravityFlags.Start);
        }

        /// <summary>
        /// The drawer callbacks do nothing here, whereas Android's toggle moves its icon and swaps
        /// the content description on open and close.
        /// </summary>
        public virtual void OnDrawerClosed(View drawerView)
        {
        }

        public virtual void OnDrawerOpened(View drawerView)
        {
        }

        public virtual void OnDrawerSlide(View drawerView, float slideOffset)
        {
        }

        public virtual void OnDrawerStateChanged(int newState)
        {
        }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }
    }

    public class AlertDialog : AppCompatDialog
    {
        internal readonly Android.App.AlertContent Content;

        protected AlertDialog(Context context) : base(context)
        {
            Content = new Android.App.AlertContent(this);
        }

        internal override string ReportText => Content.ReportText;

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.AlertContent.Params _p = new Android.App.AlertContent.Params();

            public Builder(Context context)
            {
                Context = context ?? throw new ArgumentNullException(nameof(context));
            }

            public Context Context { get; }

            public Builder SetTitle(string title) { _p.Title = title; return this; }
            public Builder SetTitle(int titleId) { _p.Title = Context.Resources.GetString(titleId); return this; }
            public Builder SetMessage(string message) { _p.Message = message; return this; }
            public Builder SetView(View view) { _p.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { _p.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Positive = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Negative = (text, handler); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(Context);
                dialog.Content.Apply(_p);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        /// <summary>
        /// Passes no theme, whereas AppCompatResources loads the drawable through the context and
        /// so resolves it with that context's theme.
        /// </summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int resId) => context.Resources.GetDrawable(resId, null);
    }
}
