// Stand-in for Mono.Android's views and widgets that Xamarin.Forms' renderers are made of: a view in
// a context, told when it is attached to and detached from the window; text views whose text the
// user types; the seek bar of a slider; colours and typefaces.
using System;
using Android.Content;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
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

        /// <summary>What the view shows; the user's typing sets it too.</summary>
        public string Text
        {
            get => text;
            set
            {
                if (text == (value ?? "")) return;
                text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text));
            }
        }

        public string Hint { get; set; }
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
