/*
 * Turns a font name into a SkiaSharp typeface. It tries the embedded resources of the assembly
 * passed to Init first, then the platform IAssetsHelper from DependencyService, and otherwise
 * returns the default typeface. Init must run before any lookup with a non-empty name, since both
 * fields start null.
 */
using SkiaSharp;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace Com.Raldaza.Controls.Helpers
{
    public static class FontsHelper
    {
        private static Assembly appAssembly;
        public static IAssetsHelper AssetsHelper;

        public static SKTypeface GetTypeface(string fullFontName)
        {
            if (string.IsNullOrEmpty(fullFontName))
            {
                return SKTypeface.Default;
            }

            SKTypeface retVal;

            // The resource name is the assembly's simple name, a dot, then fullFontName, so
            // assembly App with Fonts.a.ttf gives App.Fonts.a.ttf.
            Stream stream = appAssembly.GetManifestResourceStream($"{appAssembly.GetName().Name}.{fullFontName}");

            if (stream == null)
            {
                retVal = AssetsHelper.GetSkiaTypefaceFromAssetFont(fullFontName);
            }
            else
            {
                retVal = SKTypeface.FromStream(stream);
            }

            if (retVal != null)
            {
                return retVal;
            }

            return SKTypeface.Default;
        }

        public static void Init(Assembly assembly)
        {
            appAssembly = assembly;

            AssetsHelper = DependencyService.Get<IAssetsHelper>();
        }
    }
}
