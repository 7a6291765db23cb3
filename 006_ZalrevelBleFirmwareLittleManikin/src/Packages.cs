/*
 * Lists the firmware zip packages embedded in this assembly for four little manikin device types,
 * split into the current release and the one before it, with a combined list of both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Firmware;

namespace Zalrevel.Ble.Firmware.LittleManikins {
    public static class Packages {
        /// <summary>
        /// One main control board entry per device type. The leading zero in 01 is an ordinary
        /// integer literal, so Version(0, 95, 01, 125) is 0.95.1.125.
        /// </summary>
        public static List<ZalrevelFirmwarePackage> Latest { get; } = new List<ZalrevelFirmwarePackage> {
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_little_anne_main_1_4_2_165.zip", ZalrevelDeviceType.Little_Anne, FirmwarePackageType.MainControlBoard, new Version(1, 4, 2, 165)),
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_qcpr_la_app_OTA_0.95.1.125.zip", ZalrevelDeviceType.Little_Anne_QCPR, FirmwarePackageType.MainControlBoard, new Version(0, 95, 01, 125)),
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_qcpr_lb_app_OTA_0.65.1.103.zip", ZalrevelDeviceType.Little_Baby_QCPR, FirmwarePackageType.MainControlBoard, new Version(0, 65, 01, 103)),
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_little_junior_main_1_4_2_159.zip", ZalrevelDeviceType.Little_Junior_QCPR, FirmwarePackageType.MainControlBoard, new Version(1, 4, 2, 159))
        };

        public static List<ZalrevelFirmwarePackage> PreviousToLatestOnes { get; } = new List<ZalrevelFirmwarePackage> {
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "littleAnne_Application_1.4.1.127_DFU.zip", ZalrevelDeviceType.Little_Anne, FirmwarePackageType.MainControlBoard, new Version(1, 4, 1, 127)),
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_qcpr_la_app_OTA_0.94.1.117.zip", ZalrevelDeviceType.Little_Anne_QCPR, FirmwarePackageType.MainControlBoard, new Version(0, 94, 01, 117)),
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_little_baby_main_0_35_0_46.zip", ZalrevelDeviceType.Little_Baby_QCPR, FirmwarePackageType.MainControlBoard, new Version(0, 35, 0, 46)),
            new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_little_junior_main_1_4_2_134.zip", ZalrevelDeviceType.Little_Junior_QCPR, FirmwarePackageType.MainControlBoard, new Version(1, 4, 2, 134))
        };

        /// <summary>
        /// Static initializers run in text order, so this must stay below both lists; placed above
        /// them, Concat would receive null and fail. Built once with eight entries, newest first;
        /// later additions to either list do not appear here.
        /// </summary>
        public static List<ZalrevelFirmwarePackage> All { get; } = Latest.Concat(PreviousToLatestOnes).ToList();
    }
}
