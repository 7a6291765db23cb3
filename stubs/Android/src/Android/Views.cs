// Stand-in for Mono.Android's views and widgets that Xamarin.Forms' renderers are made of: a view in
// a context, told when it is attached to and detached from the window; text views whose text the
// user types; the seek bar of a slider; colours and typefaces.
using System;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = int.MinValue,
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>The id the layout gave it (android:id), else 0.</summary>
        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public string ContentDescription { get; set; }

        public event EventHandler Click;

        public Android.Graphics.Drawables.Drawable Background { get; private set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public int MeasuredWidth { get; private set; }

        public void SetBackground(Android.Graphics.Drawables.Drawable background) => Background = background;

        public void SetBackgroundColor(Android.Graphics.Color color) =>
            Background = new Android.Graphics.Drawables.ColorDrawable(color);

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>This view or the first of its descendants with the id.</summary>
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>Measures the view at its own width (an unspecified spec) or the width the spec gives.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The height spec is ignored here and no height is measured; Android measures both.
            var mode = (MeasureSpecMode)(widthMeasureSpec & unchecked((int)0xC0000000));
            var size = widthMeasureSpec & 0x3FFFFFFF;
            var wanted = Visibility == ViewStates.Gone ? 0 : PaddingLeft + ContentWidth() + PaddingRight;
            MeasuredWidth = mode == MeasureSpecMode.Exactly ? size : mode == MeasureSpecMode.AtMost ? Math.Min(wanted, size) : wanted;
        }

        internal virtual int ContentWidth() => 0;

        /// <summary>Asks for the view to be drawn again.</summary>
        public virtual void Invalidate()
        {
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly System.Collections.Generic.List<View> children = new System.Collections.Generic.List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => children.Add(child);

        internal override View Find(int id)
        {
            var found = base.Find(id);
            for (var i = 0; found == null && i < children.Count; i++)
                found = children[i].Find(id);
            return found;
        }

        /// <summary>The children side by side.</summary>
        internal override int ContentWidth()
        {
            var width = 0;
            foreach (var child in children)
            {
                // Every group lays its children side by side here; Android's FrameLayout takes the
                // widest child instead.
                child.Measure(0, 0);
                width += child.MeasuredWidth;
            }
            return width;
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        private string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

        /// <summary>What the view shows; the user's typing sets it too.</summary>
        public string Text
        {
            get => text;
            set
            {
                // Setting the same text raises no events here; Android notifies its watchers on
                // every set.
                if (text == (value ?? "")) return;
                text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text));
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }

        /// <summary>A hint with spans (size, typeface); null when the plain hint shows.</summary>
        public Java.Lang.ICharSequence HintFormatted { get; set; }

        public Android.Graphics.Color TextColor { get; private set; }

        public Android.Graphics.Color HintTextColor { get; private set; }

        public Android.Graphics.Typeface Typeface { get; set; }

        public bool SelectAllOnFocus { get; private set; }

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

        public void SetHintTextColor(Android.Graphics.Color color) => HintTextColor = color;

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;

        /// <summary>Android's default 14sp text, about half as wide as high per character.</summary>
        internal override int ContentWidth() => (int)(Text.Length * 14 * 0.55 * Android.Content.Res.Resources.System.DisplayMetrics.Density);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class SeekBar : Android.Views.View
    {
        public SeekBar(Context context) : base(context)
        {
        }

        private int progress;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public int Progress
        {
            get => progress;
            set
            {
                // Progress is not clamped here; Android keeps it between the bar's min and max.
                if (progress == value) return;
                progress = value;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(value));
            }
        }

        /// <summary>False: the track runs on under the thumb.</summary>
        public bool SplitTrack { get; set; } = true;

        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }

        public Android.Graphics.Drawables.Drawable Thumb { get; private set; }

        public void SetThumb(Android.Graphics.Drawables.Drawable thumb) => Thumb = thumb;

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress)
            {
                Progress = progress;
            }

            public int Progress { get; }
        }
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb() => argb;

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | (red & 0xFF) << 16 | (green & 0xFF) << 8 | blue & 0xFF);

        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;

        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;

        public static int GetBlueComponent(int color) => color & 0xFF;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public string FamilyName { get; }
        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
    }
}
