/*
 * Represents a manikin reached over BLE or USB. When a USB device is present, its id, name, type
 * and firmware type override the base values. Construction and SetDevice both re-run
 * initialization, which derives the family type. For BLE it also copies the connection state.
 */
using System.Threading.Tasks;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Devices.Cpr;
using SkillReporter.Core.Infrastructure.Extensions;
using Xamarin.Essentials;
using BleDevice = Zalrevel.Ble.Device;
using ZalrevelDeviceType = Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType;
using UsbDevice = Zalrevel.Usb.Device;

namespace SkillReporter.Core.Models.Devices.Manikins
{
	public class ManikinDevice : ZalrevelDevice
	{
		#region traits

		public override string? Id      => UsbDevice is not null ? UsbDevice?.Id : base.Id;
		public override string? Name    => UsbDevice is not null ? UsbDevice?.Name : base.Name;
		public override string? ZalrevelDeviceType => UsbDevice is not null ? UsbDevice?.DeviceType.ToString() : base.ZalrevelDeviceType;
		/// <summary>
		/// An update is offered only for BLE-connected, non-simulator manikins on platforms other
		/// than UWP, and only when the base class also reports one.
		/// </summary>
		public override bool HasUpdate => UsbDevice is null && Xamarin.Essentials.DeviceInfo.Platform != DevicePlatform.UWP && !IsSimulator && base.HasUpdate;
		public override DeviceFirmwareType DeviceFirmwareType => UsbDevice is not null ? Core.Models.Devices.DeviceFirmwareType.Resusci : base.DeviceFirmwareType;

		public ManikinFamilyType FamilyType { get; set; }
		/// <summary>
		/// When a BLE device is present it decides the answer. Otherwise the USB device type is
		/// checked against the same two simulator types.
		/// </summary>
		public bool IsSimulator =>
			BleDevice is not null
				? BleDevice.DeviceType is Zalrevel.Ble.Constants.Enums.ZalrevelDeviceType.ResusciAnneSimulator or Zalrevel.Ble.Constants.Enums.ZalrevelDeviceType.SimJuniorBLE
				: UsbDevice is not null && UsbDevice.DeviceType is Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.ResusciAnneSimulator or Zalrevel.Usb.Constants.Enums.ZalrevelDeviceType.SimJuniorBLE;

		/// <summary>
		/// Only the Little firmware type gets a composite title: firmware type, family and name
		/// joined by spaces. All other types show just Name.
		/// </summary>
		public string? ManikinTitle =>
			DeviceFirmwareType != DeviceFirmwareType.Little
				? Name
				: $"{DeviceFirmwareType} {FamilyType} {Name}";

		#endregion

		#region ctors

		public ManikinDevice(BleDevice device) : base(device)
		{
			Initialize();
		}

		public ManikinDevice(UsbDevice device) : base(device)
		{
			Initialize();
		}

		#endregion

		public override void SetDevice(BleDevice device)
		{
			base.SetDevice(device);

			Initialize();
		}

		public override void SetDevice(UsbDevice device)
		{
			base.SetDevice(device);

			Initialize();
		}

		#region helpers

		private void Initialize()
		{
			// BLE takes precedence, so when both devices are set the USB branch is skipped.
			if ( BleDevice is not null )
			{
				FamilyType = BleDevice.DeviceType.ToManikinFamily();
				State = BleDevice.ConnectionState.ToDeviceState();
				return;
			}

			if ( UsbDevice is not null )
			{
				// For USB, FamilyType is assigned on a continuation about one second later, so it
				// keeps its earlier value until then. State is not touched on this path.
				Task.Delay(1000)
					.ContinueWith(res => FamilyType = UsbDevice.DeviceType.ToManikinFamily());
			}
		}

		#endregion
	}
}
