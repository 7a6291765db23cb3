// Stand-in for Mono.Android: the Android application, settings, build and resources types the app calls.
using System.Collections.Generic;

namespace Android.Content
{
    public class ContentResolver
    {
        internal readonly Dictionary<string, string> SecureSettings = new Dictionary<string, string>();
    }

    public partial class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; set; } = new Application();

        /// <summary>The UI thread's dispatcher (the main looper); the phone host sets it.</summary>
        public static System.Threading.SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>Called by the phone when it starts the app's process.</summary>
        public virtual void OnCreate()
        {
        }
    }
}

namespace Android.Provider
{
    public static partial class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name == AndroidId) return Phone.AndroidId;
                return resolver.SecureSettings.TryGetValue(name, out var value) ? value : null;
            }
        }
    }
}

namespace Android.OS
{
    public static partial class Build
    {
        public static string CpuAbi => Phone.CpuAbi;

        public static string Model => Phone.Model;
    }
}

namespace Android.Content.Res
{
    public class Configuration
    {
        public Java.Util.Locale Locale => new Java.Util.Locale(Phone.Locale);
    }

    public partial class Resources
    {
        public static Resources System { get; } = new Resources();
        public Configuration Configuration { get; } = new Configuration();
    }
}
