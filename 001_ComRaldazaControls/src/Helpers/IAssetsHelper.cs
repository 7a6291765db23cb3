/*
 * Platform contract for loading a SkiaSharp typeface from a bundled asset font by name.
 */
using SkiaSharp;

namespace Com.Raldaza.Controls.Helpers
{
    public interface IAssetsHelper
    {
        SKTypeface GetSkiaTypefaceFromAssetFont(string fontName);
    }
}
