// Stand-in for the AndroidX libraries the app's head calls: the locale list of a configuration, a
// colour and a drawable of the app's resources, and a document tree's URI.
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.OS
{
    public class LocaleListCompat
    {
        private readonly Java.Util.Locale[] locales;

        internal LocaleListCompat(params Java.Util.Locale[] locales)
        {
            this.locales = locales;
        }

        public Java.Util.Locale Get(int index) => index < locales.Length ? locales[index] : null;
    }

    public static class ConfigurationCompat
    {
        public static LocaleListCompat GetLocales(Android.Content.Res.Configuration configuration) => new LocaleListCompat(configuration.Locale);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => Android.Content.Res.Resources.GetColor(id);
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        public static Drawable GetDrawable(Context context, int resId)
        {
            var (assembly, _, name) = Android.Content.Res.Resources.Find(resId);
            return new ResourceDrawable(name, Android.Content.Res.Resources.Open(assembly, $"drawable/{name}.xml"));
        }
    }
}

namespace AndroidX.DocumentFile.Provider
{
    public class DocumentFile
    {
        public Android.Net.Uri Uri { get; }
    }
}
