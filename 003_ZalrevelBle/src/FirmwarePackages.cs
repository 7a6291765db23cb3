using System.Collections.Generic;
using System.Linq;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Firmware;

namespace Zalrevel.Ble
{
    /// <summary>The firmware packages the app ships; devices compare their modules against them.</summary>
    public static class FirmwarePackages
    {
        private static readonly List<ZalrevelFirmwarePackage> Registered = new List<ZalrevelFirmwarePackage>();

        public static void Add(IEnumerable<ZalrevelFirmwarePackage> packages)
        {
            // Duplicates are kept. The lock guards against lookups running on other threads.
            lock (Registered) Registered.AddRange(packages);
        }

        /// <summary>The newest registered package for this device type and module, if it is newer than the module.</summary>
        internal static ZalrevelFirmwarePackage GetUpdateFor(ZalrevelDeviceType deviceType, FirmwareModuleType moduleType, System.Version version)
        {
            // A null version counts as older than any package. The highest Version wins, and among
            // equal versions the first registered wins because the ordering is stable. Returns
            // null when nothing matches.
            lock (Registered)
                return Registered
                    .Where(p => p.CompatibleDeviceTypes.Contains(deviceType) && ModuleOf(p.FirmwarePackageType) == moduleType && (version == null || p.Version > version))
                    .OrderByDescending(p => p.Version)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Package types without an entry map to Unknown, so they can only match a module that is
        /// reported as Unknown.
        /// </summary>
        private static FirmwareModuleType ModuleOf(FirmwarePackageType packageType) => packageType switch
        {
            FirmwarePackageType.New or FirmwarePackageType.MainControlBoard => FirmwareModuleType.Application,
            FirmwarePackageType.MODULE_RESUSCI_APP_MAIN => FirmwareModuleType.Main,
            FirmwarePackageType.MODULE_RESUSCI_APP_BLE => FirmwareModuleType.Ble,
            FirmwarePackageType.OS_CORE => FirmwareModuleType.CanMain,
            FirmwarePackageType.CAN_APP => FirmwareModuleType.CanModule,
            _ => FirmwareModuleType.Unknown,
        };
    }
}
