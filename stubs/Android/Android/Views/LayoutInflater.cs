// Stand-in of the device: Android.Views.LayoutInflater — builds views from the app's layout files (Resources/layout/*.xml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    /// <summary>
    /// Turns a layout file into views: framework widgets by short tag (TextView, LinearLayout, WebView…), library and
    /// app views by full Java-style name (androidx.drawerlayout.widget.DrawerLayout; a leading "com." is dropped and the
    /// name matched case-insensitively with the C# type's full name). Each view is made with its (Context) constructor.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly object TypeGate = new object();
        private static Dictionary<string, Type> _shortTags;
        private static Dictionary<string, Type> _fullNames;
        private static Assembly _typesFor;

        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            return new LayoutInflater(context);
        }

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            if (resource >= 0x01000000 && resource < 0x02000000) return InflateFramework(resource, root, attachToRoot);
            var doc = ResourceTable.LoadXml(resource, "layout");
            var element = doc.Root ?? throw new InflateException($"layout {ResourceTable.RefName(resource)} is empty");
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root);
                return root;
            }
            var view = CreateView(element, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            // With a root but attachToRoot false, Android still has the root make layout params
            // from the XML attributes and sets them on the view; here root is then ignored.
            return view;
        }

        /// <summary>The framework's list item layouts: one TextView with the id text1.</summary>
        private View InflateFramework(int resource, ViewGroup root, bool attachToRoot)
        {
            switch (resource)
            {
                case Android.Resource.Layout.SimpleListItem1:
                case Android.Resource.Layout.SimpleSpinnerItem:
                case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                    var text = new Android.Widget.TextView(Context) { Id = Android.Resource.Id.Text1, IdName = "text1" };
                    if (root != null && attachToRoot)
                    {
                        root.AddView(text);
                        return root;
                    }
                    return text;
                default:
                    throw new Resources.NotFoundException($"Resource ID #0x{resource:x}");
            }
        }

        private View CreateView(XElement element, int layout)
        {
            var tag = element.Name.LocalName;
            if (tag == "include") return Include(element);
            // A lowercase <view class="…"/> tag, which Android inflates as the class it names,
            // finds no type here and throws.
            var type = ResolveTag(tag) ?? throw new InflateException($"Binary XML file {ResourceTable.RefName(layout)}: Error inflating class {tag} (no such view in the stand-in or the app)");
            View view;
            try
            {
                // Android builds views with the (Context, AttributeSet) constructor, so a view
                // sees its attributes while it is built; here the (Context) constructor runs and
                // attributes are applied after.
                view = (View)Activator.CreateInstance(type, Context);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException($"Binary XML file {ResourceTable.RefName(layout)}: Error inflating class {tag}: {e.InnerException?.Message}");
            }
            catch (MissingMethodException)
            {
                throw new InflateException($"Binary XML file {ResourceTable.RefName(layout)}: Error inflating class {tag}: no ({nameof(Context)}) constructor");
            }
            ApplyAttributes(view, element);
            if (view is ViewGroup group) InflateChildren(element, group);
            else if (element.Elements().Any(e => e.Name.LocalName != "requestFocus" && e.Name.LocalName != "tag"))
                throw new InflateException($"Binary XML file {ResourceTable.RefName(layout)}: {tag} is not a ViewGroup but has children");
            view.FinishInflate();
            return view;
        }

        private void InflateChildren(XElement parent, ViewGroup group)
        {
            foreach (var child in parent.Elements())
            {
                var name = child.Name.LocalName;
                // <requestFocus> and <tag> are dropped here; Android gives focus to the enclosing
                // view for the first and sets a keyed tag on it for the second.
                if (name == "requestFocus" || name == "tag") continue;
                group.AddView(name == "include" ? Include(child) : CreateView(child, 0));
            }
        }

        /// <summary>&lt;include layout="@layout/x"/&gt;: the included layout's root, with the include's id and visibility.</summary>
        private View Include(XElement element)
        {
            var layoutRef = (string)element.Attribute("layout");
            var id = ResourceTable.Reference(layoutRef) ?? throw new InflateException($"<include> names no known layout: {layoutRef}");
            // An included layout whose root is <merge> throws here, since it is inflated with no
            // root, while Android adds the merge's children into the parent.
            var view = Inflate(id, null, false);
            // Only id, visibility and layout_gravity are copied from the include here; Android
            // also lets the include's android:layout_* attributes override the included root's
            // layout params.
            foreach (var attr in element.Attributes().Where(a => a.Name.Namespace == ResourceTable.AndroidNs))
            {
                if (attr.Name.LocalName == "id") SetId(view, attr.Value);
                else if (attr.Name.LocalName == "visibility") view.ApplyAttribute("visibility", attr.Value);
                else if (attr.Name.LocalName == "layout_gravity") view.ApplyAttribute("layout_gravity", attr.Value);
            }
            return view;
        }

        private static void ApplyAttributes(View view, XElement element)
        {
            foreach (var attr in element.Attributes())
            {
                if (attr.IsNamespaceDeclaration) continue;
                var ns = attr.Name.NamespaceName;
                if (ns.EndsWith("/tools", StringComparison.Ordinal)) continue;
                if (attr.Name.LocalName == "id" && ns == ResourceTable.AndroidNs.NamespaceName)
                {
                    SetId(view, attr.Value);
                    continue;
                }
                view.ApplyAttribute(attr.Name.LocalName, attr.Value);
            }
        }

        private static void SetId(View view, string value)
        {
            // @+id/name, @id/name, @android:id/name
            if (value.StartsWith("@android:id/", StringComparison.Ordinal))
            {
                var fw = ResourceTable.Reference(value);
                view.Id = fw ?? View.NoId;
                view.IdName = value.Substring(12);
                return;
            }
            var slash = value.IndexOf('/');
            var name = slash >= 0 ? value.Substring(slash + 1) : value;
            view.Id = ResourceTable.IdFor(name);
            view.IdName = name;
        }

        /// <summary>The C# view type for a layout tag.</summary>
        internal static Type ResolveTag(string tag)
        {
            EnsureTypes();
            lock (TypeGate)
            {
                if (!tag.Contains('.')) return _shortTags.TryGetValue(tag, out var t) ? t : null;
                var name = tag.StartsWith("com.", StringComparison.Ordinal) ? tag.Substring(4) : tag;
                return _fullNames.TryGetValue(name.ToLowerInvariant(), out var full) ? full : null;
            }
        }

        private static void EnsureTypes()
        {
            var app = StandIn.Device.App;
            if (_shortTags != null && _typesFor == app) return;
            lock (TypeGate)
            {
                var shortTags = new Dictionary<string, Type>(StringComparer.Ordinal);
                var fullNames = new Dictionary<string, Type>(StringComparer.Ordinal);
                var assemblies = new List<Assembly> { typeof(View).Assembly };
                if (app != null && app != typeof(View).Assembly) assemblies.Add(app);
                foreach (var asm in assemblies)
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                    {
                        if (!typeof(View).IsAssignableFrom(t) || t.IsAbstract || t.FullName == null) continue;
                        var full = t.FullName.Replace('+', '.').ToLowerInvariant();
                        if (!fullNames.ContainsKey(full)) fullNames[full] = t;
                        if (asm == typeof(View).Assembly && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views" || t.Namespace == "Android.Webkit") && t.IsPublic)
                            shortTags[t.Name] = t;
                    }
                }
                _fullNames = fullNames;
                _shortTags = shortTags;
                _typesFor = app;
            }
        }
    }

    public partial class View
    {
        /// <summary>Called when the view and its children have been made from a layout file.</summary>
        protected virtual void OnFinishInflate()
        {
        }

        internal void FinishInflate() => OnFinishInflate();
    }
}
