/*
 * Wraps a BLE AED device. Each time the device is constructed or replaced, it copies the
 * advertised serial number and maps the connection state onto the shared device state.
 */
using Zalrevel.Ble.Constants.Enums;
using SkillReporter.Core.Infrastructure.Extensions;

namespace SkillReporter.Core.Models.Devices.Aed
{
	public class AedDevice : ZalrevelDevice
	{
		#region traits

		public bool IsPair { get; set; }
		/// <summary>
		/// A BLE name of "00" marks the device as unconfigured. A null BleDevice counts as
		/// configured, because null differs from "00".
		/// </summary>
		public bool IsConfigured => BleDevice?.Name != "00";
		public bool IsBatteryLow => BleDevice.AdvertisedAedInfo.DeviceStatus == ZalrevelDeviceStatus.BatteryLow;
		public override bool HasUpdate => false;

		#endregion

		#region ctors

		public AedDevice(Zalrevel.Ble.Device device) : base(device)
		{
			Initialize();
		}

		#endregion

		public override void SetDevice(Zalrevel.Ble.Device device)
		{
			base.SetDevice(device);

			// Runs after the base swap so that the serial number and state follow the new device.
			Initialize();
		}

		#region helpers

		private void Initialize()
		{
			SerialNumber = BleDevice.AdvertisedAedInfo.SerialNumber;
			State = BleDevice.ConnectionState.ToDeviceState();
		}

		#endregion
	}
}
