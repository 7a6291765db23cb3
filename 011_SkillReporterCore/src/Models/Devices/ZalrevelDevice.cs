/*
 * Wraps a Bluetooth LE device handle, a USB device handle, or both, and derives identity, display
 * name, device type and firmware-update status from them, beside plain settable state such as
 * battery, connection state and timings. Each constructor sets one handle and leaves the other
 * null, and the SetDevice overloads can replace either one later. Id, Name, HasUpdate and
 * IsInDFUMode read only the BLE handle and give null or false without it.
 */
using System;

using Zalrevel.Ble;
using Zalrevel.Usb;

using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;

using Xamarin.Forms;

namespace SkillReporter.Core.Models.Devices;

public abstract class ZalrevelDevice
{
    public Zalrevel.Ble.Device BleDevice { get; protected set; }
    public Zalrevel.Usb.Device UsbDevice { get; protected set; }

    public virtual string Id
        => BleDevice?.Id;

    public string SerialNumber { get; set; }

    public virtual string Name
    {
        get
        {
            // The advertised name wins when it is non-empty; otherwise the cached name is
            // returned, which may itself be null.
            if (!string.IsNullOrEmpty(BleDevice?.AdvertisedName))
            {
                return BleDevice?.AdvertisedName;
            }

            return BleDevice?.CachedName;
        }
    }

    /// <summary>
    /// The BLE type text is preferred; the USB type is used only when no BLE handle is set.
    /// </summary>
    public virtual string ZalrevelDeviceType
        => BleDevice?.DeviceType.ToString() ?? UsbDevice?.DeviceType.ToString();

    public virtual bool HasUpdate
    {
        get
        {
            // The null check runs first so that DeviceFirmwareType, which needs BleDevice, is
            // never read without it.
            if (BleDevice != null &&
                (DeviceFirmwareType != DeviceFirmwareType.Little || Xamarin.Forms.Device.RuntimePlatform == "iOS"))
            {
                return BleDevice.FirmwareUpdateState != Zalrevel.Ble.Constants.Enums.FirmwareUpdateState.None;
            }

            return false;
        }
    }

    public virtual DeviceFirmwareType DeviceFirmwareType
        => BleDevice.DeviceType.ToDeviceFirmware();

    public DeviceBatteryState BatteryState { get; set; }

    public DeviceState State { get; set; }

    public bool IsInDFUMode => BleDevice != null && BleDevice.IsInDfuMode;
    public bool HasLimitedFunctionality { get; set; }
    public bool IsFirmwareInstalling { get; set; }
    public DateTime ConnectedTime { get; set; } = default;
    public long WaitConnectingDeviceTime { get; set; }

    public ZalrevelDevice(Zalrevel.Ble.Device device)
    {
        BleDevice = device;
    }

    public ZalrevelDevice(Zalrevel.Usb.Device device)
    {
        UsbDevice = device;
    }

    public virtual void SetDevice(Zalrevel.Ble.Device device)
    {
        BleDevice = device;
    }

    public virtual void SetDevice(Zalrevel.Usb.Device device)
    {
        UsbDevice = device;
    }
}
