/*
 * Reads, writes and removes string values by key, choosing the store by device type: platform
 * secure storage on physical or unknown devices, plain preferences on virtual ones. Each method
 * catches every exception, reports it to the crash analytics service and returns without
 * rethrowing. Callers therefore never see a failure and cannot tell it apart from a missing value.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Services.Secure
{
    public class SecureService : ISecureService
    {
        public async Task<string> GetAsync(string key)
        {
            try
            {
                var result = string.Empty;
                // A device type not matched below leaves the result as an empty string.
                switch (DeviceInfo.DeviceType)
                {
                    // Unknown is grouped with Physical, so only a device known to be virtual uses
                    // the preferences store.
                    case DeviceType.Unknown:
                    case DeviceType.Physical:
                        result = await SecureStorage.GetAsync(key);
                        break;
                    case DeviceType.Virtual:
                        // A missing key yields an empty string here, whereas secure storage yields
                        // null.
                        result = Preferences.Get(key, string.Empty);
                        break;
                }
                return result;
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
            // Reached only after an exception, so null can mean a failed read as well as a missing
            // key.
            return null;
        }

        public async Task SetAsync(string key, string value)
        {
            try
            {
                switch (DeviceInfo.DeviceType)
                {
                    case DeviceType.Unknown:
                    case DeviceType.Physical:
                        await SecureStorage.SetAsync(key, value);
                        break;
                    case DeviceType.Virtual:
                        Preferences.Set(key, value);
                        break;
                }
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
        }

        public void Remove(string key)
        {
            try
            {
                // Removal always targets secure storage, with no device-type switch.
                SecureStorage.Remove(key);
            }
            catch (Exception ex)
            {
                CrashAnalyticsService.Instance.TrackError(ex);
            }
        }
    }
}
