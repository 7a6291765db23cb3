/*
 * Decides whether a BLE manikin runs old Little firmware that should be forced to update. Only
 * legacy devices, meaning Little firmware in the Anne or Junior family other than LittleAnneQcpr,
 * are considered. The firmware version is taken from the device or, failing that, from its
 * advertised info.
 */
using System.Linq;
using Zalrevel.Ble;

using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Models.Devices.Manikins;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class ZalrevelDeviceExtensions
    {
        public static bool HasForceUpdatableVersion(this Zalrevel.Ble.Device device)
        {
            if (device == null)
            {
                return false;
            }

            if (!device.IsLegacyDevice())
            {
                return false;
            }

            var firmwareVersion = device.FirmwareVersion ?? device.AdvertisedLittleInfo?.FirmwareVersion;
            // Anne qualifies with an unknown version, or one not in the ignored list and at or
            // below the outdated version; Junior qualifies only while connected, with an unknown
            // version or one at or below the outdated version. && binds tighter than ||, so the
            // two families form separate branches.
            return device.DeviceType.ToManikinFamily() == ManikinFamilyType.Anne 
                   && (firmwareVersion == null || !AppConstants.IgnoredLittleAnneVersions.Any(v => v == firmwareVersion) && firmwareVersion <= AppConstants.OutdatedLittleFirmwareVersion)
                   || device.DeviceType.ToManikinFamily() == ManikinFamilyType.Junior
                   && device.ConnectionState == Zalrevel.Ble.Constants.Enums.ConnectionState.Connected
                   && (firmwareVersion == null || firmwareVersion <= AppConstants.OutdatedLittleFirmwareVersion);
        }

        public static bool IsLegacyDevice(this Zalrevel.Ble.Device device)
        {
            if (device == null || device.DeviceType == Zalrevel.Ble.Constants.Enums.ZalrevelDeviceType.LittleAnneQcpr)
            {
                return false;
            }

            var firmwareType = device.DeviceType.ToDeviceFirmware();
            var manikinFamily = device.DeviceType.ToManikinFamily();

            if (firmwareType == DeviceFirmwareType.Little
                && (manikinFamily == ManikinFamilyType.Anne
                    || manikinFamily == ManikinFamilyType.Junior))
            {
                return true;
            }

            return false;
        }
    }
}
