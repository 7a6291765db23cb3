/*
 * SkiaSharp helpers that load SVGs embedded in this assembly and draw them scaled into a box on a
 * canvas. They also pick a typeface for the current UI language. GetTypefaceByCurrentLocale copies
 * a language-specific embedded font into the app cache directory, loads it, and keeps it in one
 * static field per weight. Later calls return that cached typeface until a caller asks to override
 * it. Failures are reported to the crash analytics service and fall back to the default typeface.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using Xamarin.Essentials;

namespace SkillReporter.Forms.Infrastructure.Helpers
{
    public static class SkiaHelper
    {
        public static SKSvg LoadSvg(string svgName)
        {
            // A null or empty name gives an SKSvg that has loaded nothing, so nothing is read from
            // the resources.
            if (string.IsNullOrEmpty(svgName))
            {
                return new SKSvg();
            }

            using (var svgStream = GetImageStream(svgName))
            {
                var svg = new SKSvg();
                svg.Load(svgStream);
                return svg;
            }
        }

        /// <summary>
        /// The resource name is "&lt;assembly name&gt;.Resources.&lt;svgName&gt;", so svgName must
        /// include any subfolder and extension in dotted form. GetManifestResourceStream returns
        /// null when no such resource exists.
        /// </summary>
        public static Stream GetImageStream(string svgName)
        {
            var assembly = typeof(SkiaHelper).GetTypeInfo().Assembly;
            var assemblyName = assembly.GetName().Name;
            var imageName = $"{assemblyName}.Resources.{svgName}";
            return assembly.GetManifestResourceStream(imageName);
        }

        /// <summary>
        /// Loads the SVG by name on every call and stretches it to exactly width by height. For
        /// example, a 40x20 cull rect drawn at width 80 and height 10 gives scaleX 2 and scaleY
        /// 0.5. Note the parameter order: height comes before width.
        /// </summary>
        public static void Image(this SKCanvas canvas, string imageName, float x, float y, float height, float width,
            SKPaint paint = null)
        {
            // Save and Restore keep the translation to x,y local to this draw, so the caller's
            // canvas transform is unchanged afterwards.
            canvas.Save();
            canvas.Translate(x, y);

            var svg = LoadSvg(imageName);

            var scaleX = width / svg.Picture.CullRect.Width;
            var scaleY = height / svg.Picture.CullRect.Height;

            var matrix = SKMatrix.CreateScale(scaleX, scaleY);

            canvas.DrawPicture(svg.Picture, ref matrix, paint);
            canvas.Restore();
        }

        /// <summary>
        /// Same scaling as the overload above, but it reuses an already loaded SKSvg and does not
        /// read the resource again.
        /// </summary>
        public static void Image(this SKCanvas canvas, SKSvg svg, float x, float y, float height, float width,
            SKPaint paint = null)
        {
            canvas.Save();
            canvas.Translate(x, y);

            var scaleX = width / svg.Picture.CullRect.Width;
            var scaleY = height / svg.Picture.CullRect.Height;

            var matrix = SKMatrix.CreateScale(scaleX, scaleY);

            canvas.DrawPicture(svg.Picture, ref matrix, paint);
            canvas.Restore();
        }

        /// <summary>
        /// One cached typeface per weight, shared by every caller. They are filled on first use and
        /// replaced whenever overrideCurrentLocale forces a reload.
        /// </summary>
        private static SKTypeface CurrentLocaleRegularTypeface;
        private static SKTypeface CurrentLocaleBoldTypeface;

        /// <summary>
        /// The cache is consulted only when overrideCurrentLocale is false. Passing true reloads
        /// the font for the current UI language and replaces the cached entry for that weight,
        /// which is how a language change takes effect.
        /// </summary>
        public static SKTypeface GetTypefaceByCurrentLocale(bool isBold = false, bool overrideCurrentLocale = false)
        {
            try
            {
                if (!overrideCurrentLocale)
                {
                    if (isBold && CurrentLocaleBoldTypeface != null)
                        return CurrentLocaleBoldTypeface;
                    if (!isBold && CurrentLocaleRegularTypeface != null)
                        return CurrentLocaleRegularTypeface;
                }

                // Uses the two-letter language of CurrentUICulture. Korean, Japanese and Chinese
                // each get a matching Noto Sans font, and every other language falls through to
                // Lato.
                var locale = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                string sourceFileName = null;
                // Every language writes to the same cache file name for a given weight
                // (regular.ttf or bold.ttf), so a later copy overwrites the earlier file.
                if (locale.Equals("ko", StringComparison.CurrentCultureIgnoreCase))
                    sourceFileName = CopyToCache(
                        isBold ? "SkillReporter.Forms.Resources.Fonts.NotoSansKR-Bold.otf" : "SkillReporter.Forms.Resources.Fonts.NotoSansKR-Regular.otf",
                        isBold ? "bold.ttf" : "regular.ttf");
                else if (locale.Equals("ja", StringComparison.CurrentCultureIgnoreCase))
                    sourceFileName = CopyToCache(
                        isBold ? "SkillReporter.Forms.Resources.Fonts.NotoSansJP-Bold.otf" : "SkillReporter.Forms.Resources.Fonts.NotoSansJP-Regular.otf",
                        isBold ? "bold.ttf" : "regular.ttf");
                else if (locale.Equals("zh", StringComparison.CurrentCultureIgnoreCase))
                    sourceFileName = CopyToCache(
                        isBold ? "SkillReporter.Forms.Resources.Fonts.NotoSansSC-Bold.otf" : "SkillReporter.Forms.Resources.Fonts.NotoSansSC-Regular.otf",
                        isBold ? "bold.ttf" : "regular.ttf");

                // Reached only when the language is not Korean, Japanese or Chinese, because those
                // branches always set sourceFileName.
                if (sourceFileName == null)
                    sourceFileName = CopyToCache(
                        isBold ? "SkillReporter.Forms.Resources.Fonts.Lato-Bold.ttf" : "SkillReporter.Forms.Resources.Fonts.Lato-Regular.ttf",
                        isBold ? "bold.ttf" : "regular.ttf");

                var result = SKTypeface.FromFile(sourceFileName);

                if (isBold)
                    CurrentLocaleBoldTypeface = result;
                else
                    CurrentLocaleRegularTypeface = result;

                return result;
            }
            catch (Exception ex)
            {
                SkillReporter.Core.Services.Analytics.CrashAnalyticsService.Instance.TrackError(ex);
                return SKTypeface.Default;
            }
        }

        /// <summary>
        /// Deletes any existing file at the destination, then writes the embedded resource there in
        /// full and returns the file's path. The resource is read from the executing assembly, so
        /// source must be a full manifest resource name.
        /// </summary>
        private static string CopyToCache(string source, string destination)
        {
            var outFilePath = Path.Combine(FileSystem.CacheDirectory, destination);

            if (File.Exists(outFilePath))
                File.Delete(outFilePath);

            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
            {
                using (var outStream = new FileStream(outFilePath, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(outStream);
                }
            }

            return outFilePath;
        }
    }
}
