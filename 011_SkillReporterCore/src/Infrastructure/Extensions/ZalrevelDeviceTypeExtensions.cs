/*
 * Maps Zalrevel device type and connection enums onto the app's own enums: battery bands, manikin
 * family, firmware family and device state. The BLE and USB libraries each define their own
 * ZalrevelDeviceType, so the battery and family mappings exist twice with identical case lists and
 * thresholds, and a change to one must be mirrored in the other. Types not listed fall to a
 * default branch: the generic battery thresholds, ManikinFamilyType.Unknown or
 * DeviceFirmwareType.Unknown.
 */
using Zalrevel.Ble.Constants.Enums;

using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class ZalrevelDeviceTypeExtensions
    {
        /// <summary>
        /// Six Resusci types use one set of bands and every other type another; Full and High
        /// match, and only the lower bands differ: here Medium starts above 45 and Low above 15, in
        /// the default branch above 50 and 10.
        /// </summary>
        public static DeviceBatteryState ToManikinBatteryState(this Zalrevel.Ble.Device device, double batteryLevel)
        {
            switch (device.DeviceType)
            {
                case ZalrevelDeviceType.ResusciAnneQcpr:
                case ZalrevelDeviceType.ResusciAnneSkillReporter:
                case ZalrevelDeviceType.ResusciAnneQcprCarbon:
                case ZalrevelDeviceType.ResusciAnneAED:
                case ZalrevelDeviceType.ResusciAnneOne:
                case ZalrevelDeviceType.ResusciBabyQcpr:
                    // Thresholds are strict, e.g. 100 is Full, 75 High, 46 Medium, 45 Low, 16 Low
                    // and 15 Critical.
                    if (batteryLevel > 99) return DeviceBatteryState.Full;
                    if (batteryLevel > 74) return DeviceBatteryState.High;
                    if (batteryLevel > 45) return DeviceBatteryState.Medium;
                    return batteryLevel > 15 ? DeviceBatteryState.Low : DeviceBatteryState.Critical;

                default:
                    // Here 51 is Medium, 50 Low, 11 Low and 10 Critical; negative or NaN levels
                    // fail every test and end as Critical.
                    if (batteryLevel > 99) return DeviceBatteryState.Full;
                    if (batteryLevel > 74) return DeviceBatteryState.High;
                    if (batteryLevel > 50) return DeviceBatteryState.Medium;
                    return batteryLevel > 10 ? DeviceBatteryState.Low : DeviceBatteryState.Critical;
            }
        }
        /// <summary>
        /// USB counterpart of the BLE method above, with the same six special-cased types and the
        /// same thresholds, switched on the USB library's enum.
        /// </summary>
        public static DeviceBatteryState ToManikinBatteryState(this Zalrevel.Usb.Device device, double batteryLevel)
        {
            switch (device.DeviceType)
            {
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneQcpr:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneSkillReporter:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneQcprCarbon:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneAED:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneOne:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciBabyQcpr:
                    if (batteryLevel > 99) return DeviceBatteryState.Full;
                    if (batteryLevel > 74) return DeviceBatteryState.High;
                    if (batteryLevel > 45) return DeviceBatteryState.Medium;
                    return batteryLevel > 15 ? DeviceBatteryState.Low : DeviceBatteryState.Critical;
                
                default:
                    if (batteryLevel > 99) return DeviceBatteryState.Full;
                    if (batteryLevel > 74) return DeviceBatteryState.High;
                    if (batteryLevel > 50) return DeviceBatteryState.Medium;
                    return batteryLevel > 10 ? DeviceBatteryState.Low : DeviceBatteryState.Critical;
            }
        }

        /// <summary>
        /// Groups BLE device types into families: the Little and Resusci variants of Anne, Junior
        /// and Baby map to their family, while LittleFirmwareV4, ResusciCPRTutor, AED and
        /// LittleAnneAED are not listed and give Unknown.
        /// </summary>
        public static ManikinFamilyType ToManikinFamily(this ZalrevelDeviceType value)
        {
            switch (value)
            {
                case ZalrevelDeviceType.LittleAnne:
                case ZalrevelDeviceType.LittleAnneQcpr:
                case ZalrevelDeviceType.ResusciAnneSkillReporter:
                case ZalrevelDeviceType.ResusciAnneQcprCarbon:
                case ZalrevelDeviceType.ResusciAnneAED:
                case ZalrevelDeviceType.ResusciAnneQcpr:
                case ZalrevelDeviceType.ResusciAnneOne:
                    return ManikinFamilyType.Anne;
                case ZalrevelDeviceType.LittleJunior:
                case ZalrevelDeviceType.LittleJuniorFirmwareV4:
                case ZalrevelDeviceType.ResusciJunior:
                    return ManikinFamilyType.Junior;
                case ZalrevelDeviceType.LittleBaby:
                case ZalrevelDeviceType.ResusciBaby:
                case ZalrevelDeviceType.ResusciBabyQcpr:
                    return ManikinFamilyType.Baby;

                // Unknown makes IsLegacyDevice return false, so a type mapped here never counts as
                // legacy even with Little firmware.
                default:
                    return ManikinFamilyType.Unknown;
            }
        }

        /// <summary>
        /// USB counterpart with the same grouping; a new type must be added to both switches to map
        /// consistently.
        /// </summary>
        public static ManikinFamilyType ToManikinFamily(this Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType value)
        {
            switch (value)
            {
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.LittleAnne:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.LittleAnneQcpr:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneSkillReporter:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneQcprCarbon:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneAED:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneQcpr:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneOne:
                    return ManikinFamilyType.Anne;
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.LittleJunior:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.LittleJuniorFirmwareV4:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciJunior:
                    return ManikinFamilyType.Junior;
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.LittleBaby:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciBaby:
                case Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciBabyQcpr:
                    return ManikinFamilyType.Baby;

                default:
                    return ManikinFamilyType.Unknown;
            }
        }

        /// <summary>
        /// Classifies by firmware family, independent of manikin family: e.g. LittleFirmwareV4 is
        /// Little firmware yet has no family, and ResusciCPRTutor is Resusci firmware with family
        /// Unknown.
        /// </summary>
        public static DeviceFirmwareType ToDeviceFirmware(this ZalrevelDeviceType value)
        {
            var result = DeviceFirmwareType.Unknown;

            // ResusciBaby, ResusciJunior and ResusciCPRTutor count as Resusci firmware here yet
            // take the default battery bands above.
            if (value == ZalrevelDeviceType.ResusciAnneQcpr
                || value == ZalrevelDeviceType.ResusciAnneSkillReporter
                || value == ZalrevelDeviceType.ResusciAnneQcprCarbon
                || value == ZalrevelDeviceType.ResusciAnneAED
                || value == ZalrevelDeviceType.ResusciAnneOne
                || value == ZalrevelDeviceType.ResusciBaby
                || value == ZalrevelDeviceType.ResusciBabyQcpr
                || value == ZalrevelDeviceType.ResusciJunior
                || value == ZalrevelDeviceType.ResusciCPRTutor)
            {
                result = DeviceFirmwareType.Resusci;
            }
            else if (value == ZalrevelDeviceType.LittleAnne
                     || value == ZalrevelDeviceType.LittleAnneQcpr
                     || value == ZalrevelDeviceType.LittleFirmwareV4
                     || value == ZalrevelDeviceType.LittleBaby
                     || value == ZalrevelDeviceType.LittleJunior
                     || value == ZalrevelDeviceType.LittleJuniorFirmwareV4)
            {
                result = DeviceFirmwareType.Little;
            }

            else if (value == ZalrevelDeviceType.AED || value == ZalrevelDeviceType.LittleAnneAED)
            {
                // Returns directly instead of through result; the outcome is the same Aed value.
                return DeviceFirmwareType.Aed;
            }

            // Types in none of the three lists stay Unknown.
            return result;
        }

        /// <summary>
        /// Undefined and any unlisted state both map to Available, so a device in an unrecognised
        /// state still shows as available.
        /// </summary>
        public static DeviceState ToDeviceState(this Zalrevel.Ble.Constants.Enums.ConnectionState state)
        {
            switch (state)
            {
                case Zalrevel.Ble.Constants.Enums.ConnectionState.Undefined:
                    return DeviceState.Available;
                case Zalrevel.Ble.Constants.Enums.ConnectionState.Connected:
                    return DeviceState.Connected;
                case Zalrevel.Ble.Constants.Enums.ConnectionState.Disconnecting:
                    return DeviceState.Disconnecting;
                case Zalrevel.Ble.Constants.Enums.ConnectionState.Connecting:
                    return DeviceState.Connecting;
                default:
                    return DeviceState.Available;
            }
        }
    }
}
