// Stand-in of the device: the resource table of the installed app — its Resource class (found through the
// assembly's ResourceDesignerAttribute), the framework's Android.Resource, and the files under Resources/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    internal static class ResourceTable
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly object Gate = new object();
        private static Assembly _loadedFor;
        private static Dictionary<int, (string Kind, string Name)> _byId;
        private static Dictionary<(string Kind, string Name), int> _byName;
        private static Dictionary<string, string> _strings;
        private static Dictionary<string, string> _colors;
        private static Dictionary<string, string[]> _arrays;
        private static readonly Dictionary<string, XDocument> XmlCache = new Dictionary<string, XDocument>();
        private static int _nextSynthetic = 0x7fff0000;

        /// <summary>Resource kinds as the Resource class names its nested classes, and their folders.</summary>
        private static readonly Dictionary<string, string> Folders = new Dictionary<string, string>
        {
            ["layout"] = "layout",
            ["menu"] = "menu",
            ["animation"] = "anim",
            ["anim"] = "anim",
            ["raw"] = "raw",
            ["drawable"] = "drawable",
            ["mipmap"] = "mipmap",
            ["xml"] = "xml",
        };

        private static void EnsureLoaded()
        {
            var app = StandIn.Device.App;
            if (_byId != null && _loadedFor == app) return;
            lock (Gate)
            {
                if (_byId != null && _loadedFor == app) return;
                var byId = new Dictionary<int, (string, string)>();
                var byName = new Dictionary<(string, string), int>();
                Add(typeof(Android.Resource), byId, byName);
                var designer = FindDesigner(app);
                if (designer != null) Add(designer, byId, byName);
                _byName = byName;
                _byId = byId;
                _strings = null;
                _colors = null;
                _arrays = null;
                XmlCache.Clear();
                _loadedFor = app;
            }
        }

        /// <summary>The class named by the app assembly's [assembly: ResourceDesigner("…", IsApplication = true)].</summary>
        private static Type FindDesigner(Assembly app)
        {
            if (app == null) return null;
            foreach (var data in app.GetCustomAttributesData())
            {
                if (data.AttributeType.FullName != "Android.Runtime.ResourceDesignerAttribute") continue;
                if (data.ConstructorArguments.Count == 0 || !(data.ConstructorArguments[0].Value is string name)) continue;
                var isApp = data.NamedArguments.Any(a => a.MemberName == "IsApplication" && a.TypedValue.Value is bool b && b);
                var type = app.GetType(name, false);
                if (type != null && isApp) return type;
            }
            return null;
        }

        private static void Add(Type designer, Dictionary<int, (string, string)> byId, Dictionary<(string, string), int> byName)
        {
            bool framework = designer == typeof(Android.Resource);
            foreach (var nested in designer.GetNestedTypes(BindingFlags.Public))
            {
                var kind = nested.Name.ToLowerInvariant();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType != typeof(int)) continue;
                    var value = (int)field.GetValue(null);
                    var name = framework ? FrameworkName(field.Name) : field.Name;
                    var key = (framework ? "android:" + kind : kind, name);
                    if (!byName.ContainsKey(key)) byName[key] = value;
                    if (!byId.ContainsKey(value)) byId[value] = (kind, name);
                }
            }
        }

        /// <summary>SimpleListItem1 → simple_list_item_1, DarkerGray → darker_gray (the framework's own names).</summary>
        private static string FrameworkName(string csharpName)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < csharpName.Length; i++)
            {
                var c = csharpName[i];
                if (i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(csharpName[i - 1])))) sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        internal static bool IsFramework(int id) => ((uint)id >> 24) == 0x01;

        /// <summary>(kind, name) of a resource id, e.g. ("raw", "bell"); null when the app has no such resource.</summary>
        internal static (string Kind, string Name)? Lookup(int id)
        {
            EnsureLoaded();
            lock (Gate) return _byId.TryGetValue(id, out var e) ? e : ((string, string)?)null;
        }

        /// <summary>The id of kind/name ("id", "toolbarx"); framework names with android: ("android:id", "text1").</summary>
        internal static int? Find(string kind, string name)
        {
            EnsureLoaded();
            kind = kind?.ToLowerInvariant();
            if (kind == "anim") kind = "animation";
            if (kind == "android:anim") kind = "android:animation";
            lock (Gate) return _byName.TryGetValue((kind, name), out var id) ? id : (int?)null;
        }

        /// <summary>The id for @+id/name; a name the Resource class lacks still gets an id of its own, so the screen can name the view.</summary>
        internal static int IdFor(string name)
        {
            // A name the app's Resource class lacks gets a new id from _nextSynthetic here; on
            // Android every @+id in the app's XML is compiled into that class.
            var id = Find("id", name);
            if (id.HasValue) return id.Value;
            lock (Gate)
            {
                if (_byName.TryGetValue(("id", name), out var known)) return known;
                var synthetic = _nextSynthetic++;
                _byName[("id", name)] = synthetic;
                _byId[synthetic] = ("id", name);
                return synthetic;
            }
        }

        /// <summary>The name of a view id for the screen (null for none).</summary>
        internal static string IdName(int id)
        {
            if (id == -1 || id == 0) return null;
            var e = Lookup(id);
            return e.HasValue && e.Value.Kind == "id" ? e.Value.Name : null;
        }

        /// <summary>"@color/x", "@drawable/y", "@android:color/transparent" for the screen.</summary>
        internal static string RefName(int id)
        {
            var e = Lookup(id);
            // An id with no entry yields "#0x…" text here, where Android's
            // Resources.getResourceName throws Resources.NotFoundException.
            if (e is null) return $"#0x{id:x}";
            var kind = e.Value.Kind == "animation" ? "anim" : e.Value.Kind;
            return (IsFramework(id) ? "@android:" : "@") + kind + "/" + e.Value.Name;
        }

        // ---- files ----

        internal static string ResourcesFolder => Path.Combine(StandIn.Device.AppFolder, "Resources");

        /// <summary>Resources/&lt;folder&gt;/&lt;name&gt;.* for a resource id (null when the file is missing).</summary>
        internal static string FileOf(int id)
        {
            var e = Lookup(id);
            if (e is null || !Folders.TryGetValue(e.Value.Kind, out var folder)) return null;
            return FindFile(folder, e.Value.Name);
        }

        private static string FindFile(string folder, string name)
        {
            // Only the unqualified folder is searched, with a case-insensitive match as a
            // fallback; Android chooses among qualified folders such as drawable-hdpi or
            // layout-land by device configuration.
            var dir = Path.Combine(ResourcesFolder, folder);
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir);
            return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The XML file of a layout, menu or animation resource.</summary>
        internal static XDocument LoadXml(int id, string expectedKind)
        {
            var e = Lookup(id);
            if (e is null) throw new Resources.NotFoundException($"Resource ID #0x{id:x}");
            if (e.Value.Kind != expectedKind) throw new Resources.NotFoundException($"Resource ID #0x{id:x} is {e.Value.Kind}/{e.Value.Name}, not a {expectedKind}");
            var path = FileOf(id);
            if (path == null) throw new Resources.NotFoundException($"{expectedKind}/{e.Value.Name}: no file Resources/{Folders[expectedKind]}/{e.Value.Name}.xml");
            lock (XmlCache)
            {
                if (!XmlCache.TryGetValue(path, out var doc))
                {
                    doc = XDocument.Load(path);
                    XmlCache[path] = doc;
                }
                return doc;
            }
        }

        // ---- values ----

        private static void EnsureValues()
        {
            EnsureLoaded();
            if (_strings != null) return;
            lock (Gate)
            {
                if (_strings != null) return;
                var strings = new Dictionary<string, string>();
                var colors = new Dictionary<string, string>();
                var arrays = new Dictionary<string, string[]>();
                // Only Resources/values is read, never qualified folders such as values-fr or
                // values-night, so every configuration sees the default values. A name defined in
                // two files keeps the value from the file that sorts last, whereas the Android
                // build rejects the duplicate.
                var dir = Path.Combine(ResourcesFolder, "values");
                if (Directory.Exists(dir))
                {
                    foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var root = XDocument.Load(file).Root;
                        if (root == null) continue;
                        foreach (var el in root.Elements())
                        {
                            var name = (string)el.Attribute("name");
                            if (name == null) continue;
                            var type = el.Name.LocalName == "item" ? (string)el.Attribute("type") : el.Name.LocalName;
                            switch (type)
                            {
                                case "string":
                                    strings[name] = UnescapeString(InnerText(el));
                                    break;
                                case "color":
                                    colors[name] = el.Value.Trim();
                                    break;
                                case "string-array":
                                case "array":
                                    arrays[name] = el.Elements("item").Select(i => UnescapeString(InnerText(i))).ToArray();
                                    break;
                            }
                        }
                    }
                }
                _colors = colors;
                _arrays = arrays;
                _strings = strings;
            }
        }

        private static string InnerText(XElement el) => string.Concat(el.Nodes().Select(n => n is XText t ? t.Value : n is XElement e ? InnerText(e) : ""));

        /// <summary>Android string escapes: surrounding quotes, \n, \t, \', \", \\, \@, \?.</summary>
        internal static string UnescapeString(string raw)
        {
            if (raw == null) return null;
            var s = raw;
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            else s = System.Text.RegularExpressions.Regex.Replace(s.Trim(), @"\s+", " ");
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var n = s[++i];
                    sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        internal static string GetStringValue(string name)
        {
            EnsureValues();
            var v = _strings.TryGetValue(name, out var s) ? s : null;
            return v != null && v.StartsWith("@string/", StringComparison.Ordinal) ? GetStringValue(v.Substring(8)) : v;
        }

        /// <summary>
        /// Only these framework colours have values; ResolveColor gives 0 for any other framework
        /// colour id, where Android's getColor returns that colour's real value.
        /// </summary>
        private static readonly Dictionary<string, int> FrameworkColors = new Dictionary<string, int>
        {
            ["darker_gray"] = unchecked((int)0xFFAAAAAA),
            ["holo_red_light"] = unchecked((int)0xFFFF4444),
            ["transparent"] = 0,
            ["white"] = unchecked((int)0xFFFFFFFF),
            ["black"] = unchecked((int)0xFF000000),
        };

        /// <summary>The ARGB value of a colour resource.</summary>
        internal static int ResolveColor(int id)
        {
            var e = Lookup(id);
            if (e is null) throw new Resources.NotFoundException($"Resource ID #0x{id:x}");
            if (e.Value.Kind != "color") throw new Resources.NotFoundException($"Resource ID #0x{id:x} ({e.Value.Kind}/{e.Value.Name}) is not a colour");
            if (IsFramework(id)) return FrameworkColors.TryGetValue(e.Value.Name, out var c) ? c : 0;
            return ResolveColorValue("@color/" + e.Value.Name, 0);
        }

        /// <summary>#RGB, #ARGB, #RRGGBB, #AARRGGBB, @color/x or @android:color/x.</summary>
        internal static int ResolveColorValue(string value, int depth)
        {
            if (depth > 10 || string.IsNullOrWhiteSpace(value)) throw new Resources.NotFoundException("colour " + value);
            value = value.Trim();
            if (value.StartsWith("@android:color/", StringComparison.Ordinal))
                return FrameworkColors.TryGetValue(value.Substring(15), out var fc) ? fc : throw new Resources.NotFoundException(value);
            if (value.StartsWith("@color/", StringComparison.Ordinal))
            {
                EnsureValues();
                var name = value.Substring(7);
                if (!_colors.TryGetValue(name, out var raw)) throw new Resources.NotFoundException($"color/{name} has no value in Resources/values");
                return ResolveColorValue(raw, depth + 1);
            }
            if (value.StartsWith("#", StringComparison.Ordinal))
            {
                var hex = value.Substring(1);
                // Hex of a length other than 3, 4, 6 or 8 still parses here, with no alpha added,
                // whereas Android's Color.parseColor throws IllegalArgumentException for such
                // text.
                if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
                if (uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                {
                    if (hex.Length == 6) v |= 0xff000000;
                    return unchecked((int)v);
                }
            }
            throw new Resources.NotFoundException("colour " + value);
        }

        /// <summary>A resource reference in XML (@layout/x, @menu/y, @drawable/z, @android:color/w) to its id.</summary>
        internal static int? Reference(string value)
        {
            // Theme attribute references such as ?attr/x give null here; Android resolves them
            // against the current theme.
            if (string.IsNullOrEmpty(value) || value[0] != '@') return null;
            var body = value.Substring(1).TrimStart('+');
            var framework = body.StartsWith("android:", StringComparison.Ordinal);
            if (framework) body = body.Substring(8);
            var slash = body.IndexOf('/');
            if (slash < 0) return null;
            var kind = body.Substring(0, slash);
            var name = body.Substring(slash + 1);
            return Find(framework ? "android:" + kind : kind, name);
        }

        /// <summary>A text attribute: a literal or @string/x.</summary>
        internal static string Text(string value)
        {
            if (value == null) return null;
            if (value.StartsWith("@string/", StringComparison.Ordinal))
                return GetStringValue(value.Substring(8)) ?? throw new Resources.NotFoundException(value + " has no value in Resources/values");
            // The name after @android:string/ is returned as the text itself, not as Android's
            // framework string for that name.
            if (value.StartsWith("@android:string/", StringComparison.Ordinal)) return value.Substring(16);
            if (value.StartsWith("\\@", StringComparison.Ordinal) || value.StartsWith("\\?", StringComparison.Ordinal)) return value.Substring(1);
            return value;
        }
    }
}
