/*
 * Gathers firmware version strings from a BLE device's firmware modules into settable properties,
 * and any module not found reads "Unknown". UpdateInfo fills the version fields first. It then
 * asks the device whether the AED link service exists to choose the AED skin version. Any
 * exception is passed to the async error handler and rethrown.
 */
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.ServiceDefinitions;
using SkillReporter.Core.Infrastructure;

namespace SkillReporter.Core.Models.Devices.Manikins
{
	public class ManikinFirmwareInfo
	{
		private const string UnknownVersionString = "Unknown";

		public bool HasAvailableUpdates { get; set; }
		public async Task UpdateInfo(Zalrevel.Ble.Device device)
		{
			try
			{
				if (device is null)
				{
					return;
				}

				// Each lookup takes the first module of the given type. masterAppVersion and
				// cprAppVersion both match MainBoardApp, so they end up with the same string.
				var masterAppVersion = device?.FirmwareModules?.FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.MainBoardApp)?.Version.ToString() ?? UnknownVersionString;
				var bleAppVersion = device?.FirmwareModules?.FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.BleApp)?.Version.ToString() ?? UnknownVersionString;
				var cprAppVersion = device?.FirmwareModules?.FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.MainBoardApp)?.Version.ToString() ?? UnknownVersionString;
				var libVersion = device?.FirmwareModules?.FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.Bootloader)?.Version.ToString() ?? UnknownVersionString;

				BLEAppVersion = bleAppVersion;
				// When the device advertises AED info, its device-level firmware version replaces
				// the module lookup, and the result is null if FirmwareVersion is null.
				MainBoardAppVersion = device?.AdvertisedAedInfo is not null ? device?.FirmwareVersion?.ToString() : masterAppVersion;
				CPRAppVersion = cprAppVersion;
				CPRBootloader = UnknownVersionString;
				LibVersion = libVersion;

				// If this await throws, the version properties set above keep their new values.
				var aedLinkServicePresent = await device.HasServiceAsync(AedLinkServiceDefinition.Id);
				AEDSkinAppVersion = aedLinkServicePresent
					? device?.FirmwareVersion?.ToString()
					: string.Empty;
			}
			catch (System.Exception e)
			{
				AsyncErrorHandler.HandleException(e);
				// Rethrowing after logging means callers still observe the failure.
				throw;
			}
		}

		public string MainBoardAppVersion { get; set; } = UnknownVersionString;
		public string BLEAppVersion { get; set; } = UnknownVersionString;
		public string CPRBootloader { get; set; } = UnknownVersionString;
		public string CPRAppVersion { get; set; } = UnknownVersionString;
		public string LibVersion { get; set; } = UnknownVersionString;
		public string AEDSkinAppVersion { get; set; } = string.Empty;
	}
}
