/*
 * Lists the AED firmware images shipped with this assembly, split into the newest build and older
 * ones, plus a combined list of both.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalrevel.Ble.Constants.Enums;

namespace Zalrevel.Ble.Firmware.Aeds
{
    public static class Packages
    {
        public static List<ZalrevelFirmwarePackage> Latest { get; } = new List<ZalrevelFirmwarePackage>
        {
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, FILE_NAME: "aed_1.2.0.71.bin", DEVICE_TYPE: ZalrevelDeviceType.Aed, FIRMWARE_PACKAGE_TYPE: FirmwarePackageType.New,
                FIRMWARE_VERSION: new Version(1, 2, 0, 71)),
        };

        public static List<ZalrevelFirmwarePackage> PreviousToLatestOnes { get; } = new List<ZalrevelFirmwarePackage>
        {
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, FILE_NAME: "aed_1.2.0.70.bin", DEVICE_TYPE: ZalrevelDeviceType.Aed, FIRMWARE_PACKAGE_TYPE: FirmwarePackageType.New,
                FIRMWARE_VERSION: new Version(1, 2, 0, 70))
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below both source lists or
        /// Concat would receive null. ToList copies, so later edits to either list won't appear
        /// here. Latest entries come first.
        /// </summary>
        public static List<ZalrevelFirmwarePackage> All { get; } = Latest
            .Concat(PreviousToLatestOnes)
            .ToList();
    }
}
