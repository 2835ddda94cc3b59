// Stand-in of the device: Android.Views menus — IMenu, IMenuItem, ISubMenu, the MenuInflater reading Resources/menu/*.xml,
// and the device's menu (the options menu of an activity, a drawer's menu).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    /// <summary>
    /// Menus and items whose state lives in MenuImpl and MenuItemImpl, filled by MenuInflater from
    /// Resources/menu XML. Groups pass their visible, enabled and checkableBehavior settings to the
    /// items already added under them, and a menu nested in an item becomes that item's submenu.
    /// IMenu here offers only Clear and FindItem, and FindItem searches submenus too.
    /// </summary>
    public interface IMenu : Java.Lang.IJavaObject
    {
        void Clear();
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : Java.Lang.IJavaObject
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        View ActionView { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(View view);
    }

    /// <summary>Fills a menu from the app's Resources/menu/&lt;name&gt;.xml.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        public virtual void Inflate(int menuRes, IMenu menu)
        {
            if (menu == null) throw new ArgumentNullException(nameof(menu));
            var doc = ResourceTable.LoadXml(menuRes, "menu");
            if (doc.Root == null || doc.Root.Name.LocalName != "menu") throw new InflateException($"{ResourceTable.RefName(menuRes)}: the root element is not <menu>");
            // The cast means Inflate accepts only a menu made by this device: any other IMenu
            // throws InvalidCastException, whereas Android's MenuInflater fills any Menu through
            // its add methods.
            AddItems(doc.Root, (MenuImpl)menu, 0);
        }

        private static void AddItems(XElement parent, MenuImpl menu, int groupId)
        {
            foreach (var el in parent.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "group":
                        var gid = IdOf(el);
                        AddItems(el, menu, gid);
                        if (Attr(el, "visible") == "false") foreach (var i in menu.ItemsOfGroup(gid)) i.SetVisible(false);
                        if (Attr(el, "enabled") == "false") foreach (var i in menu.ItemsOfGroup(gid)) i.SetEnabled(false);
                        if (Attr(el, "checkableBehavior") is string cb && cb != "none") foreach (var i in menu.ItemsOfGroup(gid)) i.SetCheckable(true);
                        break;
                    case "item":
                        var item = menu.AddItem(groupId, IdOf(el), ResourceTable.Text(Attr(el, "title")));
                        item.IdName = IdName(el);
                        if (Attr(el, "icon") is string icon && ResourceTable.Reference(icon) is int iconId) item.SetIcon(iconId);
                        if (Attr(el, "visible") == "false") item.SetVisible(false);
                        if (Attr(el, "enabled") == "false") item.SetEnabled(false);
                        if (Attr(el, "checkable") == "true") item.SetCheckable(true);
                        if (Attr(el, "checked") == "true") item.SetCheckable(true).SetChecked(true);
                        item.ShowAsAction = Attr(el, "showAsAction");
                        var sub = el.Elements().FirstOrDefault(e => e.Name.LocalName == "menu");
                        if (sub != null) AddItems(sub, item.CreateSubMenu(), 0);
                        break;
                }
            }
        }

        private static string Attr(XElement el, string name) =>
            el.Attributes().FirstOrDefault(a => a.Name.LocalName == name && !a.Name.NamespaceName.EndsWith("/tools", StringComparison.Ordinal))?.Value;

        private static string IdName(XElement el)
        {
            var v = Attr(el, "id");
            if (v == null) return null;
            var slash = v.IndexOf('/');
            return slash >= 0 ? v.Substring(slash + 1) : v;
        }

        private static int IdOf(XElement el)
        {
            var name = IdName(el);
            return name == null ? 0 : ResourceTable.IdFor(name);
        }
    }

    /// <summary>The device's menu: ordered items, each with its state.</summary>
    internal class MenuImpl : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItemImpl> _items = new List<MenuItemImpl>();

        public MenuImpl(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        internal MenuItemImpl[] Items
        {
            get { lock (_items) return _items.ToArray(); }
        }

        internal IEnumerable<MenuItemImpl> ItemsOfGroup(int groupId) => Items.Where(i => i.GroupId == groupId);

        internal MenuItemImpl AddItem(int groupId, int itemId, string title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, title);
            lock (_items) _items.Add(item);
            return item;
        }

        public void Clear()
        {
            lock (_items) _items.Clear();
        }

        public IMenuItem FindItem(int id)
        {
            foreach (var item in Items)
            {
                if (item.ItemId == id) return item;
                if (item.SubMenuImpl?.FindItem(id) is IMenuItem found) return found;
            }
            return null;
        }

        /// <summary>The visible item (also in submenus) with this id name, or null.</summary>
        internal MenuItemImpl FindShown(string idName)
        {
            foreach (var item in Items.Where(i => i.IsVisible))
            {
                if (item.Name == idName) return item;
                if (item.SubMenuImpl?.FindShown(idName) is MenuItemImpl found) return found;
            }
            return null;
        }
    }

    internal sealed class SubMenuImpl : MenuImpl
    {
        public SubMenuImpl(MenuItemImpl item) : base(item.Menu.Context)
        {
            Item = item;
        }

        public MenuItemImpl Item { get; }
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        private string _title;
        private bool _visible = true, _checked, _checkable, _enabled = true;
        private Drawable _icon;
        private View _actionView;

        public MenuItemImpl(MenuImpl menu, int groupId, int itemId, string title)
        {
            Menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            _title = title;
        }

        internal MenuImpl Menu { get; }
        internal string IdName { get; set; }
        internal string ShowAsAction { get; set; }
        internal SubMenuImpl SubMenuImpl { get; private set; }

        /// <summary>The item's id name for the screen and the device input.</summary>
        internal string Name => IdName ?? ResourceTable.IdName(ItemId);

        public int ItemId { get; }
        internal int GroupId { get; }
        public Java.Lang.ICharSequence TitleFormatted => _title == null ? null : new Java.Lang.String(_title);
        internal string Title => _title;
        internal bool IsVisible => _visible;
        internal bool IsChecked => _checked;
        internal bool IsEnabled => _enabled;
        public Drawable Icon => _icon;
        public View ActionView => _actionView;

        internal SubMenuImpl CreateSubMenu() => SubMenuImpl = new SubMenuImpl(this);

        public IMenuItem SetVisible(bool visible) { _visible = visible; return this; }
        public IMenuItem SetChecked(bool @checked) { _checked = @checked; return this; }
        internal MenuItemImpl SetCheckable(bool checkable) { _checkable = checkable; return this; }
        internal MenuItemImpl SetEnabled(bool enabled) { _enabled = enabled; return this; }
        public IMenuItem SetIcon(int iconRes) { _icon = iconRes == 0 ? null : Resources.App.GetDrawable(iconRes, null); return this; }
        public IMenuItem SetActionView(View view) { _actionView = view; return this; }

        /// <summary>The item as the screen prints it: id, title, state, icon, action view.</summary>
        internal string ScreenLine()
        {
            var parts = new List<string> { Name ?? "(no id)" };
            if (!string.IsNullOrEmpty(_title)) parts.Add("\"" + _title + "\"");
            if (_checked) parts.Add("[checked]");
            else if (_checkable) parts.Add("[unchecked]");
            if (!_enabled) parts.Add("[disabled]");
            if (_icon?.ScreenName != null) parts.Add("[icon " + _icon.ScreenName + "]");
            if (_actionView != null) parts.Add("[action view " + _actionView.GetType().Name + StandIn.ScreenWriter.InlineText(_actionView) + "]");
            return string.Join(" ", parts);
        }

        public override string ToString() => _title ?? Name ?? ItemId.ToString();
    }
}
