// Stand-in for Mono.Android's layouts, adapters and list popup, the layout inflater and the app's
// resources: views are built from the app's own layout XML (embedded from its Resources folder) and
// its colours and drawables are looked up by the ids of its Resource class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace Android
{
    /// <summary>The framework's own resources.</summary>
    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Names the app's Resource class (Resource.designer.cs).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        private static Dictionary<int, (Assembly Assembly, string Type, string Name)> ids;

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>The app's resource with the id: its assembly, type (layout, color, ...) and name.</summary>
        internal static (Assembly Assembly, string Type, string Name) Find(int id)
        {
            if (ids == null)
            {
                var found = new Dictionary<int, (Assembly, string, string)>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var designer = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                    foreach (var type in designer == null ? Type.EmptyTypes : assembly.GetType(designer.FullName, true).GetNestedTypes())
                        foreach (var field in type.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                            found[(int)field.GetRawConstantValue()] = (assembly, type.Name.ToLowerInvariant(), field.Name);
                }
                ids = found;
            }
            return ids.TryGetValue(id, out var resource) ? resource : throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        /// <summary>The XML file the app ships under Resources/ (e.g. "layout/item_spinner.xml").</summary>
        internal static XDocument Open(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream("Resources/" + path) ?? throw new NotFoundException("Resources/" + path))
                return XDocument.Load(stream);
        }

        /// <summary>A colour of the app's values (res/values/*.xml) as ARGB.</summary>
        internal static int GetColor(int id)
        {
            var (assembly, _, name) = Find(id);
            var value = assembly.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/"))
                .SelectMany(n => Open(assembly, n.Substring("Resources/".Length)).Root.Elements("color"))
                .FirstOrDefault(c => (string)c.Attribute("name") == name)?.Value.Trim().TrimStart('#')
                ?? throw new NotFoundException($"color/{name}");
            // Only six- or eight-digit values are read here; Android also accepts #RGB, #ARGB and
            // references to other colours.
            return unchecked((int)Convert.ToUInt32(value.Length == 6 ? "FF" + value : value, 16));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public float Density => (float)Phone.Density;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public static class TypedValue
    {
        /// <summary>
        /// Sp is scaled by density alone here; Android uses the scaled density, which follows the
        /// user's font size.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Android.Views
{
    public class LayoutInflater
    {
        private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>Builds the views of the app's layout; attached to the root when asked.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var (assembly, _, name) = Android.Content.Res.Resources.Find(resource);
            var view = Create(Android.Content.Res.Resources.Open(assembly, $"layout/{name}.xml").Root, assembly);
            if (attachToRoot)
                root?.AddView(view);
            // The inflated view is returned even when attached; Android returns the root then.
            return view;
        }

        private View Create(XElement element, Assembly app)
        {
            var typeName = element.Name.LocalName;
            // Tags such as merge and include are looked up as classes here and fail; Android's
            // inflater handles them itself.
            var type = typeName.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null)
                : Type.GetType($"Android.Widget.{typeName}") ?? Type.GetType($"Android.Views.{typeName}");
            if (type == null)
                throw new InvalidOperationException($"Binary XML: class {typeName} not found");
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) is ConstructorInfo withAttributes
                ? withAttributes.Invoke(new object[] { context, null })
                : Activator.CreateInstance(type, context));

            string Attribute(string attribute) => (string)element.Attribute(XName.Get(attribute, AndroidNamespace));
            // Only id, visibility and text are applied, the text taken literally, and constructors
            // get a null attribute set; Android applies every attribute and resolves @string
            // references.
            var id = Attribute("id");
            if (id != null)
                view.Id = (int)app.GetType(app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>().FullName + "+Id")
                    .GetField(id.Substring(id.IndexOf('/') + 1)).GetRawConstantValue();
            if (Attribute("visibility") is string visibility)
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            if (view is Android.Widget.TextView text && Attribute("text") is string value)
                text.Text = value;
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child, app));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>A list's rows: by default a text view with each item's text.</summary>
    public class ArrayAdapter : Java.Lang.Object, IListAdapter
    {
        private readonly IList items;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, (IList)new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, (IList)new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, IList objects) : this(context, resource, 0, objects)
        {
        }

        public ArrayAdapter(Context context, int resource, Java.Lang.Object[] objects) : this(context, resource, 0, (IList)objects)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, Java.Lang.Object[] objects) : this(context, resource, textViewResourceId, (IList)objects)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
        {
            Context = context;
            items = objects ?? new List<object>();
        }

        protected ArrayAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            items = new List<object>();
        }

        public Context Context { get; }

        public virtual int Count => items.Count;

        public virtual int GetItemViewType(int position) => 0;

        /// <summary>
        /// The layout resource, text view id and convertView are ignored here; Android inflates the
        /// resource and reuses convertView.
        /// </summary>
        public virtual View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView(Context) { Text = items[position]?.ToString() };
    }

    public class AdapterView
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    /// <summary>A list in a popup under its anchor view; the user clicks one of its rows.</summary>
    public class ListPopupWindow : Java.Lang.Object
    {
        private IListAdapter adapter;

        public ListPopupWindow(Context context)
        {
        }

        /// <summary>The list popup on the phone's screen, if one is open.</summary>
        public static ListPopupWindow Showing { get; private set; }

        public View AnchorView { get; set; }

        public int ContentWidth { get; private set; }

        public bool IsShowing { get; private set; }

        /// <summary>The rows shown while the popup is open.</summary>
        public IReadOnlyList<View> Rows { get; private set; } = new View[0];

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public void SetAdapter(IListAdapter adapter) => this.adapter = adapter;

        public void SetContentWidth(int width) => ContentWidth = width;

        public void Show()
        {
            var list = new FrameLayout(AnchorView?.Context);
            Rows = Enumerable.Range(0, adapter?.Count ?? 0).Select(i => adapter.GetView(i, null, list)).ToList();
            IsShowing = true;
            Showing = this;
        }

        public void Dismiss()
        {
            IsShowing = false;
            Rows = new View[0];
            if (Showing == this)
                Showing = null;
        }

        /// <summary>The user clicks the row (an enabled one).</summary>
        public void PerformItemClick(int position)
        {
            if (IsShowing && Rows[position].Enabled)
                ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(position));
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    /// <summary>A drawable of the app's res/drawable, by its name.</summary>
    public class ResourceDrawable : Drawable
    {
        internal ResourceDrawable(string name, System.Xml.Linq.XDocument xml)
        {
            Name = name;
            Xml = xml;
        }

        public string Name { get; }

        public System.Xml.Linq.XDocument Xml { get; }
    }

    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public Color Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public float CornerRadius { get; private set; }

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetColor(Color color) => Color = color;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}
