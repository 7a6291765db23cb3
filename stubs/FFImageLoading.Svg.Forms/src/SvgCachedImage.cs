// Stand-in for FFImageLoading.Forms.CachedImage and FFImageLoading.Svg.Forms.SvgCachedImage: an
// image view with a source and an aspect; the SVG view draws its source ("resource://<embedded
// resource name>") into a SkiaSharp picture.
using System;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>An image embedded in an assembly, named by a "resource://name" address.</summary>
    public class EmbeddedResourceImageSource : ImageSource
    {
        public EmbeddedResourceImageSource(Uri uri) { Uri = uri; }

        public Uri Uri { get; }
    }

    /// <summary>XAML's image addresses: "resource://" ones are embedded images, the rest as Xamarin.Forms reads them.</summary>
    public class CachedImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value != null && value.StartsWith("resource://", StringComparison.Ordinal)
                ? new EmbeddedResourceImageSource(new Uri(value))
                : new ImageSourceConverter().ConvertFromInvariantString(value);
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), propertyChanged: OnSourceChanged);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(CachedImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        protected virtual void OnSourceChanged() => InvalidateMeasure();

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CachedImage)bindable).OnSourceChanged();
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
        SKPicture _picture;
        bool _loaded;

        /// <summary>The source's SVG, loaded when first drawn; null when it cannot be loaded.</summary>
        public SKPicture Picture
        {
            get
            {
                if (!_loaded)
                {
                    _loaded = true;
                    _picture = Load(Source);
                }
                return _picture;
            }
        }

        protected override void OnSourceChanged()
        {
            _loaded = false;
            _picture = null;
            base.OnSourceChanged();
        }

        static SKPicture Load(ImageSource source)
        {
            var uri = (source as FFImageLoading.Forms.EmbeddedResourceImageSource)?.Uri ?? (source as UriImageSource)?.Uri;
            if (uri?.Scheme != "resource") return null;
            var name = uri.OriginalString.Substring("resource://".Length);
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(name));
            try
            {
                using (var stream = assembly?.GetManifestResourceStream(name))
                {
                    if (stream == null) throw new ArgumentException("no embedded resource " + name);
                    return new SKSvg().Load(stream);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"[FFImageLoading] {name}: {e.Message}");
                return null;
            }
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>The Android renderer's start-up call; the views here draw themselves, so it has nothing to register.</summary>
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
