namespace Zalrevel.Ble.Firmware
{
    /// <summary>
    /// Adds no behaviour of its own; both constructors only forward to
    /// FirmwareInstallationOnSameDevice.
    /// </summary>
    public class FirmwareInstallationOnResusciCanModule : FirmwareInstallationOnSameDevice
    {
        public FirmwareInstallationOnResusciCanModule(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId, firmwarePackage)
        { }

        public FirmwareInstallationOnResusciCanModule(FirmwareModule firmwareModule) : base(firmwareModule)
        { }
    }
}
