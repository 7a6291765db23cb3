// Stand-in for SkiaSharp.Extended.Svg's SKSvg: the SVG is parsed and drawn by Svg.Skia; this keeps
// the old API (Load, Picture, CanvasSize, ViewBox).
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        readonly global::Svg.Skia.SKSvg _svg = new global::Svg.Skia.SKSvg();

        public SKPicture Picture { get; private set; }

        /// <summary>The SVG's width and height.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>The SVG's viewBox; its canvas when it has none.</summary>
        public SKRect ViewBox { get; private set; }

        public SKPicture Load(Stream stream)
        {
            var document = global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(stream);
            Picture = _svg.FromSvgDocument(document);
            var box = document.ViewBox;
            var hasBox = box.Width > 0 && box.Height > 0;
            CanvasSize = document.Width.Type != global::Svg.SvgUnitType.Percentage && document.Height.Type != global::Svg.SvgUnitType.Percentage
                ? new SKSize(document.Width.Value, document.Height.Value)
                : hasBox ? new SKSize(box.Width, box.Height) : Picture?.CullRect.Size ?? SKSize.Empty;
            ViewBox = hasBox ? SKRect.Create(box.MinX, box.MinY, box.Width, box.Height) : SKRect.Create(CanvasSize);
            return Picture;
        }
    }
}
