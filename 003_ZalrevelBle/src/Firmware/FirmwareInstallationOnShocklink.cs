namespace Zalrevel.Ble.Firmware
{
    /// <summary>
    /// Runs the shared same-device installation unchanged; only the type differs.
    /// </summary>
    public class FirmwareInstallationOnShocklink : FirmwareInstallationOnSameDevice
    {
        public FirmwareInstallationOnShocklink(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        { }

        public FirmwareInstallationOnShocklink(FirmwareModule firmwareModule) : base(firmwareModule)
        { }
    }
}
