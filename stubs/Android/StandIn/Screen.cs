// Stand-in of the device: the phone's screen — what it shows now (Describe) and the user's input on it
// (tap, hold, swipe, type, pick, slide, menu), delivered through the events and listeners the app subscribes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Screen
    {
        // ---------------------------------------------------------------- what the screen shows

        /// <summary>
        /// The foreground activity (toolbar title and subtitle, options menu, view tree), then each window above it
        /// (dialogs, overlays). Hidden views are left out.
        /// </summary>
        public static string Describe() => Device.RunOnMain(DescribeNow);

        private static string DescribeNow()
        {
            var w = new ScreenWriter();
            var activity = Device.ForegroundActivity;
            if (activity == null)
            {
                w.Line(0, "(home screen: the app is not in the foreground)");
            }
            else
            {
                w.Line(0, "activity " + activity.GetType().Name);
                var toolbar = (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportToolbar;
                if (toolbar != null)
                {
                    if (!IsShown(toolbar)) w.Line(0, "toolbar (hidden)");
                    else
                    {
                        var marks = new List<string>();
                        toolbar.ScreenMarks(marks);
                        w.Line(0, "toolbar" + ScreenWriter.Quote(toolbar.Title) + (string.IsNullOrEmpty(toolbar.Subtitle) ? "" : " —" + ScreenWriter.Quote(toolbar.Subtitle)) + ScreenWriter.Marks(marks));
                        if (OptionsMenu(activity) is MenuImpl menu) w.WriteMenu(menu, 0);
                    }
                }
                var decor = activity.Window?.DecorView;
                if (decor != null) w.WriteView(decor, 0);
            }
            foreach (var (root, kind) in Device.Windows)
            {
                var where = (root.LayoutParameters as WindowManagerLayoutParams)?.Gravity;
                var place = where == null ? "" : (where.Value & GravityFlags.Bottom) == GravityFlags.Bottom ? " (bottom)" : (where.Value & GravityFlags.Top) == GravityFlags.Top ? " (top)" : "";
                w.Line(0, "window " + kind + place);
                w.WriteView(root, 1, null, forceLine: true);
            }
            if (Android.Views.InputMethods.InputMethodManager.KeyboardShown) w.Line(0, "(keyboard shown)");
            return w.ToString();
        }

        private static IMenu OptionsMenu(Android.App.Activity activity) => (activity as AndroidX.Activity.ComponentActivity)?.OptionsMenu;

        /// <summary>The view and all its parents are visible.</summary>
        internal static bool IsShown(View v)
        {
            for (var p = v; p != null; p = p.Parent as View)
                if (p.Visibility != ViewStates.Visible) return false;
            return true;
        }

        // ---------------------------------------------------------------- device input

        /// <summary>Taps a view (the N-th with that id, or row N of a list), a preference, or a menu item.</summary>
        public static void Tap(string id, int? n = null) => Device.RunOnMain(() =>
        {
            var target = Find(id, n, allowRows: true);
            switch (target)
            {
                case RowTarget row:
                    TapRow(row);
                    break;
                case AndroidX.Preference.Preference pref:
                    if (!pref.Enabled) throw new InvalidOperationException($"{id} is disabled");
                    pref.PerformClick();
                    break;
                case MenuItemImpl:
                    MenuNow(id);
                    break;
                case View view:
                    TapView(view, id);
                    break;
            }
        });

        /// <summary>Presses a view for the given time: touch Down, (a long click after 0.5 s), Up. Blocks for that time when called off the main thread.</summary>
        public static void Hold(string id, double seconds)
        {
            var view = Device.RunOnMain(() => Find(id, null, allowRows: false) as View ?? throw new ArgumentException($"{id} cannot be held"));
            Device.RunOnMain(() => CheckEnabled(view, id));
            var down = Environment.TickCount64;
            Device.RunOnMain(() => view.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Down, 540, 1200, down)));
            var ms = (long)(seconds * 1000);
            if (Device.IsMainThread)
            {
                if (ms >= 500) Device.PostDelayed(view.LongPressTimeout, 500);
                Device.PostDelayed(() => view.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Up, 540, 1200, down)), ms);
                return;
            }
            if (ms >= 500)
            {
                Thread.Sleep(500);
                Device.RunOnMain(view.LongPressTimeout);
                ms -= 500;
            }
            Thread.Sleep((int)Math.Max(0, ms));
            Device.RunOnMain(() => view.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Up, 540, 1200, down)));
        }

        /// <summary>Swipes a list row (ItemTouchHelper → OnSwiped) or a view with a touch listener (Down, Moves, Up) left or right; a short swipe moves a tenth of the width (a row springs back).</summary>
        public static void Swipe(string id, string leftOrRight, int? n = null, bool shortSwipe = false) => Device.RunOnMain(() =>
        {
            var dir = (leftOrRight ?? "").Trim().ToLowerInvariant();
            if (dir != "left" && dir != "right") throw new ArgumentException("swipe left or right");
            var target = Find(id, n, allowRows: true);
            if (target is RowTarget row && row.List is AndroidX.RecyclerView.Widget.RecyclerView rv)
            {
                if (!shortSwipe) rv.SwipeRow(row.Index, dir == "left" ? AndroidX.RecyclerView.Widget.ItemTouchHelper.Left : AndroidX.RecyclerView.Widget.ItemTouchHelper.Right);
                return;
            }
            if (!(target is View view)) throw new ArgumentException($"{id} cannot be swiped");
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent is AndroidX.RecyclerView.Widget.RecyclerView list && list.TouchHelper != null)
                {
                    var index = Array.FindIndex(list.Holders, h => h.ItemView == v);
                    if (!shortSwipe) list.SwipeRow(index, dir == "left" ? AndroidX.RecyclerView.Widget.ItemTouchHelper.Left : AndroidX.RecyclerView.Widget.ItemTouchHelper.Right);
                    return;
                }
                if (v.HasTouchHandlers)
                {
                    CheckEnabled(v, id);
                    SwipeTouches(v, dir == "left" ? -1 : 1, shortSwipe ? new[] { 0.05f, 0.1f } : new[] { 0.1f, 0.25f, 0.45f, 0.65f });
                    return;
                }
            }
            throw new InvalidOperationException($"{id} does not respond to swipes");
        });

        private static void SwipeTouches(View v, int sign, float[] steps)
        {
            var down = Environment.TickCount64;
            float start = sign < 0 ? 900 : 180;
            float width = v.Width;
            v.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Down, start, 1200, down));
            foreach (var f in steps)
                v.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Move, start + sign * f * width, 1200, down));
            v.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Up, start + sign * steps[^1] * width, 1200, down));
        }

        /// <summary>Types text into a text field (it replaces what was there); the keyboard comes up.</summary>
        public static void Type(string id, string text) => Device.RunOnMain(() =>
        {
            var view = Find(id, null, allowRows: false) as View;
            if (!(view is EditText edit)) throw new ArgumentException($"{id} is not a text field");
            CheckEnabled(edit, id);
            edit.RequestFocus();
            Android.Views.InputMethods.InputMethodManager.KeyboardShown = true;
            // The whole text is set in one step, unlike typing on a device, where each key changes
            // the field and raises its own text change.
            edit.Text = text ?? "";
        });

        /// <summary>Picks entry N (1-based) of a spinner, a list preference, or a list.</summary>
        public static void Pick(string id, int n) => Device.RunOnMain(() =>
        {
            var target = Find(id, null, allowRows: false);
            switch (target)
            {
                case AndroidX.Preference.ListPreference list:
                    if (!list.Enabled) throw new InvalidOperationException($"{id} is disabled");
                    list.Pick(n - 1);
                    break;
                case AbsSpinner spinner:
                    CheckEnabled(spinner, id);
                    spinner.FlushRows();
                    spinner.Pick(n - 1);
                    break;
                case AdapterView listView:
                    CheckEnabled(listView, id);
                    TapRow(new RowTarget(listView, n - 1));
                    break;
                case AndroidX.RecyclerView.Widget.RecyclerView rv:
                    TapRow(new RowTarget(rv, n - 1));
                    break;
                default:
                    throw new ArgumentException($"{id} has nothing to pick from");
            }
        });

        /// <summary>Moves a slider's thumb (or a range slider's two thumbs) to the values.</summary>
        public static void Slide(string id, float value, float? value2 = null) => Device.RunOnMain(() =>
        {
            if (!(Find(id, null, allowRows: false) is Google.Android.Material.Slider.BaseSlider slider)) throw new ArgumentException($"{id} is not a slider");
            CheckEnabled(slider, id);
            slider.Slide(value2.HasValue ? new[] { value, value2.Value } : new[] { value });
        });

        /// <summary>Taps an options-menu item, a drawer item (opening the drawer first), or opens the drawer (its id, or "home" for ☰).</summary>
        public static void Menu(string id) => Device.RunOnMain(() => MenuNow(id));

        private static void MenuNow(string id)
        {
            var activity = Device.ForegroundActivity ?? throw new InvalidOperationException("the app is not in the foreground");
            if (TopDialog() is Android.App.Dialog dialog) throw new InvalidOperationException($"a dialog is showing ({dialog.GetType().Name}); its buttons take the input");
            var decor = activity.Window?.DecorView;
            var toolbar = (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportToolbar;
            if (id == "home")
            {
                if (toolbar?.DrawerToggle == null || !IsShown(toolbar)) throw new ArgumentException("no ☰ button on the toolbar");
                toolbar.DrawerToggle.Toggle();
                return;
            }
            if (toolbar != null && IsShown(toolbar) && OptionsMenu(activity) is MenuImpl menu && menu.FindShown(id) is MenuItemImpl item)
            {
                if (!item.IsEnabled) throw new InvalidOperationException($"menu item {id} is disabled");
                if (item.ActionView != null) TapView(item.ActionView, id);
                else ((AndroidX.Activity.ComponentActivity)activity).PerformOptionsItem(item);
                return;
            }
            foreach (var v in Walk(decor, shownOnly: false))
            {
                if (v is Google.Android.Material.Navigation.NavigationView nav && IsShown(nav))
                {
                    var drawer = nav.Parent as AndroidX.DrawerLayout.Widget.DrawerLayout;
                    if (nav.IdName == id || drawer?.IdName == id)
                    {
                        drawer?.OpenDrawer((int)GravityFlags.Start);
                        return;
                    }
                    if (nav.FindShownItem(id) is MenuItemImpl navItem)
                    {
                        if (!navItem.IsEnabled) throw new InvalidOperationException($"menu item {id} is disabled");
                        if (drawer != null && !drawer.IsDrawerOpen((int)GravityFlags.Start)) drawer.OpenDrawer((int)GravityFlags.Start);
                        nav.PerformItem(navItem);
                        return;
                    }
                }
            }
            throw new ArgumentException($"no menu item {id}" + (toolbar != null && !IsShown(toolbar) ? " (the toolbar is hidden)" : ""));
        }

        // ---------------------------------------------------------------- finding what the user means

        private sealed class RowTarget
        {
            public RowTarget(View list, int index) { List = list; Index = index; }
            public View List { get; }
            public int Index { get; }
        }

        private static Android.App.Dialog TopDialog()
        {
            var windows = Device.Windows;
            for (int i = windows.Count - 1; i >= 0; i--)
                if (windows[i].Root is Android.App.Dialog.DialogWindowView d) return d.Dialog;
            return null;
        }

        /// <summary>The views the user can touch now, top window first; a dialog covers what is below it.</summary>
        private static IEnumerable<View> TouchableRoots()
        {
            var windows = Device.Windows;
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                yield return windows[i].Root;
                if (windows[i].Root is Android.App.Dialog.DialogWindowView) yield break;
            }
            var decor = Device.ForegroundActivity?.Window?.DecorView;
            if (decor != null) yield return decor;
        }

        private static IEnumerable<View> Walk(View root, bool shownOnly)
        {
            if (root == null || (shownOnly && root.Visibility != ViewStates.Visible)) yield break;
            yield return root;
            var children = shownOnly ? root.ShownChildren : (root as ViewGroup)?.Children ?? Array.Empty<View>();
            foreach (var c in children)
                foreach (var v in Walk(c, shownOnly)) yield return v;
        }

        private static string NameOf(View v) => v.IdName ?? Android.Content.Res.ResourceTable.IdName(v.Id);

        /// <summary>A shown view by id name (the N-th when several have it; with allowRows, row N of a list), a preference key, a menu item, or a view type name.</summary>
        private static object Find(string id, int? n, bool allowRows)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("no id given");
            var roots = TouchableRoots().ToList();
            var views = roots.SelectMany(r => Walk(r, shownOnly: true)).ToList();
            var matches = views.Where(v => NameOf(v) == id).ToList();
            if (matches.Count == 0) matches = views.Where(v => v.ScreenTypeName == id || v.GetType().Name == id).ToList();
            if (matches.Count > 0)
            {
                var first = matches[0];
                if (allowRows && n.HasValue && matches.Count == 1 && IsList(first))
                {
                    var count = RowCount(first);
                    if (n.Value < 1 || n.Value > count) throw new ArgumentException($"no row {n.Value} in {id} (it has {count})");
                    return new RowTarget(first, n.Value - 1);
                }
                if (n.HasValue)
                {
                    if (n.Value < 1 || n.Value > matches.Count) throw new ArgumentException($"no view {id} number {n.Value} (there are {matches.Count})");
                    return matches[n.Value - 1];
                }
                return first;
            }
            foreach (var list in views.OfType<AndroidX.Preference.PreferenceListView>())
                if (list.FindShown(id) is AndroidX.Preference.Preference pref) return pref;
            var activity = Device.ForegroundActivity;
            if (activity != null && TopDialog() == null)
            {
                if (OptionsMenu(activity) is MenuImpl menu && menu.FindShown(id) is MenuItemImpl item) return item;
                foreach (var nav in views.OfType<Google.Android.Material.Navigation.NavigationView>())
                    if (nav.FindShownItem(id) is MenuItemImpl navItem) return navItem;
            }
            var hint = TopDialog() != null ? " (a dialog is showing)" : Device.ForegroundActivity == null ? " (the app is not in the foreground)" : "";
            throw new ArgumentException($"no view {id}{hint}");
        }

        private static bool IsList(View v) => v is AdapterView || v is AndroidX.RecyclerView.Widget.RecyclerView;

        private static int RowCount(View v) => v switch
        {
            AdapterView a => Flushed(a).Rows.Length,
            AndroidX.RecyclerView.Widget.RecyclerView r => Flushed(r).Holders.Length,
            _ => 0,
        };

        private static AdapterView Flushed(AdapterView a) { a.FlushRows(); return a; }
        private static AndroidX.RecyclerView.Widget.RecyclerView Flushed(AndroidX.RecyclerView.Widget.RecyclerView r) { r.Flush(); return r; }

        private static void CheckEnabled(View v, string id)
        {
            if (!v.Enabled) throw new InvalidOperationException($"{id} is disabled");
        }

        private static void TapRow(RowTarget row)
        {
            switch (row.List)
            {
                case AbsSpinner spinner:
                    CheckEnabled(spinner, spinner.IdName);
                    spinner.Pick(row.Index);
                    break;
                case AdapterView list:
                    CheckEnabled(list, list.IdName);
                    if (list.RowAt(row.Index) is View r && (r.HasClickHandlers || r.HasTouchHandlers)) Touch(r);
                    else list.PerformItemClick(row.Index);
                    break;
                case AndroidX.RecyclerView.Widget.RecyclerView rv:
                    var holder = rv.Holders[row.Index];
                    TapView(holder.ItemView, rv.IdName + " row " + (row.Index + 1));
                    break;
            }
        }

        /// <summary>A tap: the touch goes to the view, or to the nearest parent that responds (a list's row: ItemClick).</summary>
        private static void TapView(View view, string id)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent is AdapterView list && !(v.HasClickHandlers || v.HasTouchHandlers || v.HasLongClickHandlers))
                {
                    var index = Array.IndexOf(list.Rows, v);
                    if (index >= 0)
                    {
                        CheckEnabled(list, id);
                        list.PerformItemClick(index);
                        return;
                    }
                }
                if (v.HasClickHandlers || v.HasTouchHandlers || v.HasLongClickHandlers)
                {
                    CheckEnabled(v, id);
                    Touch(v);
                    return;
                }
                if (v is AndroidX.AppCompat.Widget.Toolbar || v.Parent == null) break;
            }
            throw new InvalidOperationException($"{id} does not respond to taps");
        }

        private static void Touch(View v)
        {
            var down = Environment.TickCount64;
            // Down and Up are dispatched straight to the view, one right after the other, without
            // passing through its parents first as a touch on a device does.
            v.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Down, 540, 1200, down));
            v.DispatchTouchEvent(MotionEvent.Make(MotionEventActions.Up, 540, 1200, down));
        }
    }

    /// <summary>Writes the screen: one line a view, indented by depth.</summary>
    internal sealed class ScreenWriter
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public void Line(int depth, string text) => _sb.Append(' ', depth * 2).Append(text).Append('\n');

        public override string ToString() => _sb.ToString();

        internal static string Quote(string text) => string.IsNullOrEmpty(text) ? "" : " \"" + text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";

        internal static string Marks(List<string> marks) => marks.Count == 0 ? "" : " " + string.Join(" ", marks.Select(m => "[" + m + "]"));

        private static readonly HashSet<Type> PlainContainers = new HashSet<Type>
        {
            typeof(FrameLayout), typeof(LinearLayout), typeof(RelativeLayout), typeof(ScrollView), typeof(ViewGroup),
        };

        public void WriteView(View v, int depth) => WriteView(v, depth, null, false);

        public void WriteRow(View row, int index, int depth, bool selected)
        {
            var prefix = $"row {index + 1}{(selected ? " [selected]" : "")}:";
            if (row is TextView text && text.Id == Android.Resource.Id.Text1 && row.Visibility == ViewStates.Visible)
            {
                var marks = new List<string>();
                text.ScreenMarks(marks);
                Line(depth, prefix + Quote(text.ScreenText) + Marks(marks));
                return;
            }
            WriteView(row, depth, prefix, forceLine: true);
        }

        /// <summary>A view's line (type, id, text, state) and what it holds; plain layouts without id print only their children.</summary>
        public void WriteView(View v, int depth, string prefix, bool forceLine)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            if (v is Space) return;
            var id = v.IdName ?? Android.Content.Res.ResourceTable.IdName(v.Id);
            var marks = new List<string>();
            v.ScreenMarks(marks);
            if (v.HasClickHandlers && !(v is Button) && !(v is CompoundButton)) marks.Add("tappable");
            else if (v.HasTouchHandlers && !v.HasClickHandlers) marks.Add("touch");
            var extra = Extra(v);
            if (extra != null) marks.Add(extra);
            if (!forceLine && id == null && marks.Count == 0 && PlainContainers.Contains(v.GetType()))
            {
                v.ScreenChildren(this, depth);
                return;
            }
            var line = (prefix != null ? prefix + " " : "") + v.ScreenTypeName + (id != null ? " " + id : "") + Quote(v.ScreenText) + Marks(marks);
            Line(depth, line);
            v.ScreenChildren(this, depth + 1);
        }

        /// <summary>A view of another part that describes itself (e.g. the map view): its internal string Describe().</summary>
        private static string Extra(View v)
        {
            var m = v.GetType().GetMethod("Describe", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (m == null || m.ReturnType != typeof(string)) return null;
            try { return (string)m.Invoke(v, null); }
            catch (TargetInvocationException e) { return "describe failed: " + e.InnerException?.Message; }
        }

        public void WriteMenu(MenuImpl menu, int depth)
        {
            foreach (var item in menu.Items.Where(i => i.IsVisible))
            {
                Line(depth, "menu " + item.ScreenLine());
                if (item.SubMenuImpl != null) WriteMenu(item.SubMenuImpl, depth + 1);
            }
        }

        /// <summary>The texts shown inside a view, for one line (an action view's badge).</summary>
        internal static string InlineText(View v)
        {
            var texts = new List<string>();
            void Collect(View x)
            {
                if (x.Visibility != ViewStates.Visible) return;
                if (!string.IsNullOrEmpty(x.ScreenText)) texts.Add(x.ScreenText);
                if (x is ViewGroup g) foreach (var c in g.Children) Collect(c);
            }
            Collect(v);
            return texts.Count == 0 ? "" : " " + string.Join(" ", texts.Select(t => "\"" + t + "\""));
        }
    }
}
