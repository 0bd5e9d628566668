// The stand-in device's resource loader: names and values from the app's Resource designer class,
// layouts and drawables from the XML files the app embeds (Resources/layout, Resources/drawable).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Res
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Dictionary<string, int>> tables = new Dictionary<string, Dictionary<string, int>>();

        static Dictionary<string, int> Table(string kind)
        {
            lock (tables)
            {
                if (!tables.TryGetValue(kind, out var t))
                {
                    var type = Device.App.GetType(Device.App.GetName().Name + ".Resource+" + kind);
                    tables[kind] = t = type == null ? new Dictionary<string, int>()
                        : type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
                }
                return t;
            }
        }

        public static int Value(string kind, string name) => Table(kind).TryGetValue(name, out var v) ? v : 0;
        public static string Name(string kind, int value) => Table(kind).FirstOrDefault(p => p.Value == value).Key;

        static XElement Load(string folder, string kind, int id)
        {
            string name = Name(kind, id) ?? throw new ArgumentException($"Resource ID #0x{id:x} is not a {kind.ToLower()}");
            using var s = Device.App.GetManifestResourceStream($"{Device.App.GetName().Name}.Resources.{folder}.{name}.xml");
            return XDocument.Load(s).Root;
        }

        public static View Inflate(Context context, int layout) => Build(context, Load("layout", "Layout", layout), null);

        public static Android.Graphics.Drawables.Drawable Drawable(int id)
        {
            var root = Load("drawable", "Drawable", id);
            // Width and height are read as plain dp numbers, with no scaling to pixels, whereas
            // Android gives intrinsic sizes in pixels.
            int Dp(string a) => int.TryParse(((string)root.Attribute(android + a) ?? "-1").Replace("dp", ""), out var v) ? v : -1;
            return new Android.Graphics.Drawables.Drawable { IntrinsicWidth = Dp("width"), IntrinsicHeight = Dp("height") };
        }

        /// <summary>Java class names map to the stand-in's namespaces: com.google.android.gms.maps.X is Android.Gms.Maps.X.</summary>
        static Type JavaType(string name)
        {
            if (!name.Contains('.')) return typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            var parts = name.Split('.').SkipWhile(p => p == "com" || p == "google").ToArray();
            string full = string.Join(".", parts.Select((p, i) => i == parts.Length - 1 ? p : char.ToUpper(p[0]) + p.Substring(1)));
            return typeof(View).Assembly.GetType(full) ?? throw new InvalidOperationException("Binary XML: Error inflating class " + name);
        }

        static View Build(Context context, XElement e, ViewGroup parent)
        {
            string idText = (string)e.Attribute(android + "id");
            int id = idText == null ? 0 : Value("Id", idText.Substring(idText.IndexOf('/') + 1));
            if (e.Name.LocalName == "fragment")
            {
                var f = (AndroidX.Fragment.App.Fragment)Activator.CreateInstance(JavaType((string)e.Attribute(android + "name") ?? (string)e.Attribute("class")));
                ((AndroidX.Fragment.App.FragmentActivity)context).SupportFragmentManager.AddFromLayout(f, id, parent);
                return null;
            }
            // Only the id, text and visibility attributes are applied here. A text that names a
            // resource with "@" is left unset, whereas Android's inflater resolves it.
            var v = (View)Activator.CreateInstance(JavaType(e.Name.LocalName), context);
            v.Id = id;
            string text = (string)e.Attribute(android + "text");
            if (v is TextView tv && text != null && !text.StartsWith("@")) tv.Text = text;
            v.Visibility = (string)e.Attribute(android + "visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (v is ViewGroup g)
                foreach (var c in e.Elements())
                {
                    var child = Build(context, c, g);
                    if (child != null) g.AddView(child);
                }
            return v;
        }
    }
}
