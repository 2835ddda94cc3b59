// Stand-in of the device: AlertContent, the content of AppCompat's alert dialog — title, message, custom view and buttons.
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>The views of an alert dialog: alertTitle, message, the custom view, button1 (positive) and button2 (negative).</summary>
    internal sealed class AlertContent
    {
        private readonly Dialog _dialog;
        private string _title, _message;

        internal sealed class Params
        {
            public string Title, Message;
            public View View;
            public bool Cancelable = true;
            public (string Text, EventHandler<DialogClickEventArgs> Handler)? Positive, Negative;
        }

        public AlertContent(Dialog dialog)
        {
            _dialog = dialog;
        }

        public string ReportText => (_title ?? "") + (_message != null ? (_title != null ? " — " : "") + _message : "");

        public void Apply(Params p)
        {
            var context = _dialog.Context;
            _title = p.Title;
            _message = p.Message;
            _dialog.SetCancelable(p.Cancelable);
            var panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
            if (p.Title != null) panel.AddView(new TextView(context) { Id = Android.Resource.Id.Title, IdName = "alertTitle", Text = p.Title });
            if (p.Message != null) panel.AddView(new TextView(context) { Id = Android.Resource.Id.Message, IdName = "message", Text = p.Message });
            if (p.View != null)
            {
                if (p.View.Parent is ViewGroup parent) parent.RemoveView(p.View);
                panel.AddView(p.View);
            }
            var buttons = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            AddButton(buttons, p.Negative, Android.Resource.Id.Button2, "button2", -2);
            AddButton(buttons, p.Positive, Android.Resource.Id.Button1, "button1", -1);
            if (buttons.ChildCount > 0) panel.AddView(buttons);
            _dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            _dialog.SetContentView(panel);
        }

        private void AddButton(ViewGroup buttons, (string Text, EventHandler<DialogClickEventArgs> Handler)? spec, int id, string idName, int which)
        {
            if (spec is null) return;
            var (text, handler) = spec.Value;
            var button = new Button(_dialog.Context) { Id = id, IdName = idName, Text = text };
            // The handler runs and the dialog closes synchronously inside Click, whereas
            // AppCompat's alert controller posts both the button message and the dismiss to the
            // dialog's handler.
            button.Click += (s, e) =>
            {
                handler?.Invoke(_dialog, new DialogClickEventArgs(which));
                _dialog.Dismiss();
            };
            buttons.AddView(button);
        }
    }
}
