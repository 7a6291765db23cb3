/*
 * Extends a stageable firmware package with what identifies it: the firmware version, the set of
 * device types it fits, its package type and, optionally, CAN module application and library ids.
 * Every constructor funnels into the first one, which sets the version, device types and package
 * type. Each overload then sets only the CAN id or ids it receives. Any id that is not passed
 * keeps the default value of its type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.ServiceDefinitions;

namespace Zalrevel.Ble.Firmware
{
    public class ZalrevelFirmwarePackage : FirmwarePackage
    {
        public Version Version { get; }

        /// <summary>
        /// The set is stored as passed, not copied, so later changes to the caller's set are
        /// visible here.
        /// </summary>
        public HashSet<ZalrevelDeviceType> CompatibleDeviceTypes { get; }

        public FirmwarePackageType FirmwarePackageType { get; }

        public CanModuleApplicationId CanModuleApplicationId { get; }

        public CanModuleCanLibId CanModuleCanLibId { get; }

        public ZalrevelFirmwarePackage(Assembly assembly, string manifestResourceName, HashSet<ZalrevelDeviceType> compatibleDeviceTypes, FirmwarePackageType firmwarePackageType, Version version)
            : base(assembly, manifestResourceName)
        {
            Version = version;
            CompatibleDeviceTypes = compatibleDeviceTypes;
            FirmwarePackageType = firmwarePackageType;
        }

        /// <summary>
        /// Overload for a package that fits a single device type; it wraps that type in a new
        /// one-entry set before chaining.
        /// </summary>
        public ZalrevelFirmwarePackage(Assembly assembly, string FILE_NAME, ZalrevelDeviceType DEVICE_TYPE, FirmwarePackageType FIRMWARE_PACKAGE_TYPE, Version FIRMWARE_VERSION)
            : this(assembly, FILE_NAME, new HashSet<ZalrevelDeviceType> { DEVICE_TYPE }, FIRMWARE_PACKAGE_TYPE, FIRMWARE_VERSION)
        {
        }

        /// <summary>
        /// This overload and the next have the same parameter count and differ only in the type of
        /// the last argument, which picks which CAN id gets set.
        /// </summary>
        public ZalrevelFirmwarePackage(Assembly assembly, string manifestResourceName, HashSet<ZalrevelDeviceType> compatibleDeviceTypes, FirmwarePackageType firmwarePackageType, Version version, CanModuleCanLibId canModuleCanLibId)
            : this(assembly, manifestResourceName, compatibleDeviceTypes, firmwarePackageType, version)
        {
            CanModuleCanLibId = canModuleCanLibId;
        }

        public ZalrevelFirmwarePackage(Assembly assembly, string manifestResourceName, HashSet<ZalrevelDeviceType> compatibleDeviceTypes, FirmwarePackageType firmwarePackageType, Version version, CanModuleApplicationId canModuleApplicationId)
            : this(assembly, manifestResourceName, compatibleDeviceTypes, firmwarePackageType, version)
        {
            CanModuleApplicationId = canModuleApplicationId;
        }

        /// <summary>
        /// Sets both CAN ids after the base chain has set the shared fields.
        /// </summary>
        public ZalrevelFirmwarePackage(Assembly assembly, string manifestResourceName, HashSet<ZalrevelDeviceType> compatibleDeviceTypes, FirmwarePackageType firmwarePackageType, Version version, CanModuleApplicationId canModuleApplicationId, CanModuleCanLibId canModuleCanLibId)
            : this(assembly, manifestResourceName, compatibleDeviceTypes, firmwarePackageType, version)
        {
            CanModuleApplicationId = canModuleApplicationId;
            CanModuleCanLibId = canModuleCanLibId;
        }
    }
}
