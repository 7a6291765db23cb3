using System;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace SkillReporter.Forms.Controls
{
    /// <summary>
    /// Draws an SVG embedded in this assembly ("resource://&lt;manifest name&gt;"), scaled to fit
    /// inside Padding and, unless TintColor is Default, filled with TintColor.
    /// </summary>
    public class TintedCachedImage : SKCanvasView
    {
        private const string ResourceScheme = "resource://";

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(TintedCachedImage), null, propertyChanged: OnSourceChanged);

        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedCachedImage), Color.Default, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(TintedCachedImage), default(Thickness), propertyChanged: OnAppearanceChanged);

        private SKSvg svg;

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (TintedCachedImage)bindable;
            // Every Source change reloads the picture; a failed load leaves svg null and the
            // surface blank.
            image.svg = LoadSvg(newValue as string);
            image.InvalidateSurface();
        }

        private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue) => ((TintedCachedImage)bindable).InvalidateSurface();

        /// <summary>
        /// An empty source or a name with no embedded resource gives no picture.
        /// </summary>
        private static SKSvg LoadSvg(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }

            var name = source.StartsWith(ResourceScheme, StringComparison.Ordinal) ? source.Substring(ResourceScheme.Length) : source;
            using (var stream = typeof(TintedCachedImage).Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }

                var loaded = new SKSvg();
                // Load reads the stream here, before the using block disposes it.
                loaded.Load(stream);
                return loaded;
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var canvas = e.Surface.Canvas;
            // The canvas is cleared first, so an empty or missing picture leaves a blank surface.
            canvas.Clear();
            var picture = svg?.Picture;
            // A zero-sized picture would make the scale below divide by zero.
            if (picture == null || picture.CullRect.Width <= 0 || picture.CullRect.Height <= 0)
            {
                return;
            }

            // Padding is in layout units; the surface is in pixels.
            var density = Width > 0 ? (float)(e.Info.Width / Width) : 1f;
            var area = new SKRect(
                (float)Padding.Left * density,
                (float)Padding.Top * density,
                e.Info.Width - (float)Padding.Right * density,
                e.Info.Height - (float)Padding.Bottom * density);
            // Padding larger than the view leaves nothing to draw into.
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            // The smaller ratio keeps the aspect. An area of 200×100 with a 50×50 picture gives a
            // scale of 2, which fills the height and centres the width.
            var scale = Math.Min(area.Width / picture.CullRect.Width, area.Height / picture.CullRect.Height);
            canvas.Save();
            // Translating before scaling keeps the offset in pixels and puts the picture's centre
            // on the area's centre.
            canvas.Translate(area.MidX - picture.CullRect.MidX * scale, area.MidY - picture.CullRect.MidY * scale);
            canvas.Scale(scale);
            using (var paint = new SKPaint())
            {
                if (TintColor != Color.Default)
                {
                    // Forms colour channels run from 0 to 1, so each is multiplied by 255 to make
                    // a byte.
                    var tint = new SKColor((byte)(TintColor.R * 255), (byte)(TintColor.G * 255), (byte)(TintColor.B * 255), (byte)(TintColor.A * 255));
                    // SrcIn keeps the picture's alpha and replaces its colour with the tint,
                    // giving a one-colour silhouette.
                    paint.ColorFilter = SKColorFilter.CreateBlendMode(tint, SKBlendMode.SrcIn);
                }
                canvas.DrawPicture(picture, paint);
            }
            canvas.Restore();
        }
    }
}
