/*
 * Declares scanning and connection handling for ZalrevelDevice units: starting and stopping a
 * search, connecting, waiting for a device to appear, disconnecting, and reading battery state,
 * serial number, manikin info, device info and lifetime data. Callers can read the scanned list
 * and a running flag, and can set the DFU mode flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using JsonEvents.CPREvents.DataModel;

namespace SkillReporter.Core.Services.Manikins.Scaners
{
	public interface IScannerService
	{
		List<ZalrevelDevice> ScannedDevices { get; }

		bool IsRunning { get; }

		bool IsInDFUMode { get; set; }

		Task StartSearchingDevicesAsync();

		Task StopSearchingDevicesAsync();

		Task<bool> ConnectDeviceAsync(ZalrevelDevice device);

		Task WaitForDeviceToAppearAsync(ZalrevelDevice device);

		Task DisconnectDeviceAsync(ZalrevelDevice device);

		Task<DeviceBatteryState> GetBatteryStateAsync(ZalrevelDevice device);

		IEnumerable<ZalrevelDevice> GetNewScannedDevices();

		Task<ManikinInfo> GetManikinInfoAsync(DeviceModel data);

		Task<DeviceInfo> GetDeviceInfoAsync(ManikinDevice device);

		Task<ManikinLifeTimeData> GetManikinLifeTimeInfoAsync(DeviceModel data);

		Task<string> GetSerialNumberAsync(ZalrevelDevice device);

		/// <summary>
		/// Renaming reports success as a bool, so callers check it rather than expect an exception.
		/// </summary>
		Task<bool> RenameMinikinAsync(ZalrevelDevice device, string name);
	}
}
