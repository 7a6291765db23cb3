using System;
using Zalrevel.Ble.Constants.Enums;

namespace Zalrevel.Ble.Firmware
{
    /// <summary>One firmware module a device reports, with the registered package that would update it (null when current).</summary>
    public class FirmwareModule
    {
        public FirmwareModule(string deviceId, ZalrevelDeviceType deviceType, FirmwareModuleType firmwareModuleType, Version version)
        {
            DeviceId = deviceId;
            DeviceType = deviceType;
            FirmwareModuleType = firmwareModuleType;
            Version = version;
            // Looked up once, here. Packages registered later are not seen by this instance. The
            // value is null when no newer compatible package exists. A null version matches every
            // compatible package.
            UpdatePackage = FirmwarePackages.GetUpdateFor(deviceType, firmwareModuleType, version);
        }

        public string DeviceId { get; }
        public ZalrevelDeviceType DeviceType { get; }
        public FirmwareModuleType FirmwareModuleType { get; }
        public Version Version { get; }
        public ZalrevelFirmwarePackage UpdatePackage { get; }

        public override string ToString() => $"{FirmwareModuleType} {Version} on {DeviceId}";
    }
}
