/*
 * Implements IApplicationInfo by reading Xamarin.Essentials AppInfo on every call, so no value is
 * cached between calls.
 */
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;
using Xamarin.Essentials;

namespace JsonEvents.CPREvents.ClientSpecificClass.ApplicationInfo
{
    public class BaseApplicationInfo : IApplicationInfo
    {
        public string GetApplicationName()
        {
            return Xamarin.Essentials.AppInfo.Name;
        }

        public string GetApplicationNameSpace()
        {
            // A null package name is returned as an empty string.
            return Xamarin.Essentials.AppInfo.PackageName ?? "";
        }

        public string GetApplicationVersion()
        {
            // Joins version and build with a spaced dash, so version 1.4.0 and build 27 give
            // "1.4.0 - 27".
            return Xamarin.Essentials.AppInfo.VersionString + " - " + Xamarin.Essentials.AppInfo.BuildString;
        }
    }
}
