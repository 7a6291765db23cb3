// Stand-in for Xamarin.Essentials.AppInfo and VersionTracking: the installed app's identity. The
// host sets it from the app's manifest; until then it is read from the entry assembly.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string Name { get; set; } = Entry.GetName().Name;
        public static string PackageName { get; set; } = Entry.GetName().Name?.ToLowerInvariant();
        public static string VersionString { get; set; } = Entry.GetName().Version?.ToString(3);
        public static string BuildString { get; set; } = Entry.GetName().Version?.Revision.ToString();
        public static Version Version => Version.Parse(VersionString);
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }
}
