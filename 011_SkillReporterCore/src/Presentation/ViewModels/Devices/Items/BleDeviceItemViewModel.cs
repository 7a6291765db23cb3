/*
 * Wraps a Bluetooth-connected device as a list item, passing it to the shared base as a BLE
 * connection and keeping its BLE handle for the battery reading. Opening device info records an
 * analytics event, then shows the info dialog. The dialog's callback rebuilds the option items.
 * Failures are reported to crash analytics instead of propagating.
 */
using System.Text;
using System.Threading.Tasks;

using Xamarin.Essentials;
using MvvmCross.Commands;

using Zalrevel.Ble;
using Zalrevel.Ble.Firmware;

using Zalrevel.Dfu;

using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;

using SkillReporter.Core.Services.Analytics;

using Resources = SkillReporter.Core.Presentation.Localization.Resources;

using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Devices.Items
{
	public class BleDeviceItemViewModel : BaseDeviceItemViewModel
	{
		#region Properties
		public Device BleDevice { get; }
		/// <summary>
		/// The device's battery value is scaled by 100, so 0.42 becomes 42; with no BLE handle the
		/// whole expression is null and falls back to 0.
		/// </summary>
		public override double BatteryLevelPercent => BleDevice?.BatteryLevelPercent * 100 ?? 0;
		#endregion

		#region Constructor
		public BleDeviceItemViewModel(ZalrevelDevice device, bool isEnable, string analyticTitle)
			   : base(ConnectionDeviceType.Ble, device, isEnable, analyticTitle)
		{
			BleDevice = device.BleDevice;
		}
		#endregion

		#region Methods
		protected override async Task ShowDeviceInfoAsync()
		{
			try
			{
				AnalyticProvider.TrackEvent(
					eventCategory: AnalyticTitle,
					interaction: Zalrevel.Events.Models.Enums.InteractionType.Adjust,
					eventName: "Show device info",
					eventType: Zalrevel.Events.Models.Enums.EventType.Completed,
					optionalText: $"{Device.DeviceFirmwareType}");

				// The callback re-runs InitializeOptionItems so the item's options reflect
				// whatever the dialog changed.
				await DialogService.ShowDeviceInfoAsync(Device, () =>
				{
					InitializeOptionItems();
				});
			}
			catch (System.Exception ex)
			{
				CrashAnalyticsService.Instance.TrackError(ex);
			}
		}

		/// <summary>
		/// Looks the device up again in the scanner by BLE id to read its advertised AED data; if
		/// that lookup or any part is missing, the value line is left empty rather than failing.
		/// </summary>
		private Task GetAedInfo()
		{
			var builder = new StringBuilder();
			var device = Scanner.Instance.GetDeviceOrDefault(BleDevice.Id);

			builder.AppendLine("<b>" + Resources.ManikinInfo_Type + "</b>");
			builder.AppendLine("AED Trainer");
			builder.AppendLine("<br>");
			builder.AppendLine("<b>" + Resources.ManikinInfo_SerialNumber + "</b>");
			builder.AppendLine(device?.AdvertisedAedInfo?.SerialNumber?.ToString());
			builder.AppendLine("<br>");
			builder.AppendLine("<b>" + Resources.ManikinInfo_BLEFirmware + "</b>");
			builder.AppendLine(device?.AdvertisedAedInfo?.FirmwareVersionFullFormat?.ToString());
			builder.AppendLine("<br>");

			return DialogService.ShowComfirmAsync(Resources.ManikinsView_Aed_Info, builder.ToString(), Resources.Okay, AlertObjectViewType.Manikin);
		}
		#endregion
	}
}
