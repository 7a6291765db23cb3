namespace Zalrevel.Ble.Firmware
{
    /// <summary>
    /// Runs the shared same-device installation unchanged; only the type differs.
    /// </summary>
    public class FirmwareInstallationOnResusciMain : FirmwareInstallationOnSameDevice
    {
        public FirmwareInstallationOnResusciMain(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        { }

        public FirmwareInstallationOnResusciMain(FirmwareModule firmwareModule) : base(firmwareModule)
        { }
    }
}
