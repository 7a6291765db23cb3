// Stand-in for Mono.Android's char sequences and text spans: a string with spans (size, typeface)
// set over ranges of it.
using System.Collections.Generic;

namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;

        public SpannableString(string text)
        {
            this.text = text ?? "";
        }

        public List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> Spans { get; } = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public int Length() => text.Length;

        /// <summary>
        /// The range is not checked here; Android throws when it lies outside the text.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end, flags));

        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public class AbsoluteSizeSpan : Java.Lang.Object
    {
        public AbsoluteSizeSpan(int size, bool dip)
        {
            Size = size;
            Dip = dip;
        }

        public int Size { get; }
        public bool Dip { get; }
    }

    public class TypefaceSpan : Java.Lang.Object
    {
        public TypefaceSpan(Android.Graphics.Typeface typeface)
        {
            Typeface = typeface;
        }

        public Android.Graphics.Typeface Typeface { get; }
    }
}
