/*
 * Holds fixed catalogues of firmware packages for the ResusciFamily device type. Each entry is
 * built from this assembly, a zip file name, a package type, a version and, for CAN libraries and
 * CAN applications, numeric module ids. Two lists are filled when the type initializes, one with
 * the newest set and one with an older set, and a third list joins them. Nothing is computed at
 * call time: callers read these lists, which are mutable List instances shared by every caller.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Zalrevel.Ble.Constants.Enums;

namespace Zalrevel.Ble.Firmware.ResusciManikins
{
    /// <summary>
    /// Static initializers run in text order on first use of the class, which is why All is
    /// declared after the two lists it reads; moved above them, it would find them null and Concat
    /// would throw.
    /// </summary>
    public static class Packages
    {
        /// <summary>
        /// Eleven entries. CAN_APP entries carry a CanModuleApplicationId. The two cpr_ra_interface
        /// apps both use application id 23 and differ only by CanLib id: 1 matches the
        /// canlib_STM32F0 entry and 3 matches the canlib_STM32L4 entry, so a lookup by application
        /// id alone finds two packages.
        /// </summary>
        public static List<ZalrevelFirmwarePackage> Latest { get; } = new List<ZalrevelFirmwarePackage>
        {
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "canlib_STM32L4_2.1.0.68.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.OS_CORE, new Version(2, 1, 0, 68), (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)3),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "canlib_STM32F0_2.1.0.68.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.OS_CORE, new Version(2, 1, 0, 68), (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)1),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_resusci_family_ble_1_21_1_124.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.MODULE_RESUSCI_APP_BLE, new Version(1, 21, 1, 124)),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_resusci_family_main_1_22_0_164.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.MODULE_RESUSCI_APP_MAIN, new Version(1, 22, 0, 164)),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_4_aedlink_1.2.1.24.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 2, 1, 24), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)4),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_8_cpr_1.1.1.23.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 1, 1, 23), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)8),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_16_xiphoid_1.0.0.15.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 0, 0, 15), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)16),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_23_cpr_ra_interface_STM32F0_2.0.0.42.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(2, 0, 0, 42), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)23, (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)1),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_45_cpr_ra_interface_STM32L4_2.0.0.42.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(2, 0, 0, 42), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)23, (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)3),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_28_resusci_power_1.2.0.29.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 2, 0, 29), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)28),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_34_diffpressure_ventilation_1.0.1.4.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 0, 1, 4), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)34)
        };

        public static List<ZalrevelFirmwarePackage> PreviousToLatestOnes { get; } = new List<ZalrevelFirmwarePackage>
        {
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "canlib_STM32L4_2.0.0.65.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.OS_CORE, new Version(2, 0, 0, 65), (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)3),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "canlib_STM32F0_1.3.0.51.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.OS_CORE, new Version(1, 3, 0, 51), (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)1),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_resusci_family_ble_1_20_0_120.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.MODULE_RESUSCI_APP_BLE, new Version(1, 20, 0, 120)),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_resusci_family_main_1_22_0_163.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.MODULE_RESUSCI_APP_MAIN, new Version(1, 22, 0, 163)),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_8_cpr_1.0.2.20.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 0, 2, 20), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)8),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_23_cpr_ra_interface_1.2.0.21.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 2, 0, 21), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)23, (Zalrevel.Ble.ServiceDefinitions.CanModuleCanLibId)1),
			new ZalrevelFirmwarePackage(typeof(Packages).Assembly, "fw_can_app_28_resusci_power_1.2.0.29.zip", ZalrevelDeviceTypes.ResusciFamily, FirmwarePackageType.CAN_APP, new Version(1, 2, 0, 29), (Zalrevel.Ble.ServiceDefinitions.CanModuleApplicationId)28),
        };

        /// <summary>
        /// A snapshot made once at initialization, with Latest entries first and the older ones
        /// after, so an in-order search meets the newest package of a kind first. Adding to either
        /// source list later does not change All, and the resusci_power package appears in it
        /// twice.
        /// </summary>
        public static List<ZalrevelFirmwarePackage> All { get; } = Latest.Concat(PreviousToLatestOnes).ToList();
    }
}
