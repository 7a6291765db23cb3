// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: instead of sending events and error
// reports to the service, it prints them as log lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"[AppCenter] start '{appSecret}' with {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static bool _enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!_enabled) return;
            var values = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine($"[AppCenter] event {name}{values}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend,
    }

    public static class Crashes
    {
        static bool _enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            Console.WriteLine($"[AppCenter] crash reports: {userConfirmation}");
        }

        public static void TrackError(Exception exception)
        {
            if (_enabled) Console.WriteLine($"[AppCenter] error {exception}");
        }
    }
}
