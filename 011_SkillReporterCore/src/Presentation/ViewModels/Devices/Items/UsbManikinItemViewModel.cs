/*
 * List item for a manikin connected over USB. It keeps the manikin's USB Device object and shows
 * its battery level as a percentage. On request it builds an info text with bold HTML headings and
 * shows it in a confirmation dialog. ShowDeviceInfoAsync logs an analytics event, looks the device
 * up again in the scanner by id, reads the serial number through the manikins service, and in
 * debug mode also reads the device's current guideline limits. Exceptions inside its try block go
 * to crash analytics instead of the caller.
 */
using System;
using System.Text;

using System.Threading.Tasks;

using Zalrevel.Usb;
using Zalrevel.Usb.Constants.Enums;

using Acr.UserDialogs;

using MvvmCross.ViewModels;

using SkillReporter.Core.Models;

using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Services;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices.Manikins;

namespace SkillReporter.Core.Presentation.ViewModels.Devices.Items
{
    public class UsbManikinItemViewModel : BaseDeviceItemViewModel
    {
        public Device UsbDevice { get; }

        /// <summary>
        /// The stored value is scaled by 100, so 0.75 is shown as 75.
        /// </summary>
        public override double BatteryLevelPercent => UsbDevice.BatteryLevelPercent * 100;

        public UsbManikinItemViewModel(ManikinDevice manikin, bool isEnable, string analyticTitle) : 
            base(ConnectionDeviceType.Usb, manikin, isEnable, analyticTitle)
        {
            // The USB object is captured once here; the battery reading uses it, while the info
            // dialog fetches the device from the scanner again.
            UsbDevice = manikin.UsbDevice;
        }

        protected async override Task ShowDeviceInfoAsync()
        {
            // This event is tracked before the try block, so a failure here reaches the caller
            // instead of crash analytics.
            AnalyticProvider.TrackEvent(AnalyticTitle, Zalrevel.Events.Models.Enums.InteractionType.Action,
            "Show device info", Zalrevel.Events.Models.Enums.EventType.Info, Device.DeviceFirmwareType.ToString());

            try
            {
                StringBuilder stringBuilder = new StringBuilder();

                // A fresh lookup by the stored id supplies the device type, firmware version and
                // guideline data used below.
                Device device = Scanner.Instance.GetDeviceOrDefault(UsbDevice.Id);

                var headFirmwareVersion = device.MainFirmwareVersion;

                stringBuilder.AppendLine($"<b>{ Resources.ManikinInfo_Type }</b>");
                stringBuilder.AppendLine(device.DeviceType.ToString());
                stringBuilder.AppendLine(string.Empty);
                stringBuilder.AppendLine($"<b>{ Resources.ManikinInfo_SerialNumber }</b>");

                // The serial number comes from the base item's Device cast to ManikinDevice, not
                // from the scanner instance looked up above.
                var serial = await ManikinsService.GetSerialNumberAsync(Device as ManikinDevice);
                stringBuilder.AppendLine(serial);

                stringBuilder.AppendLine(string.Empty);
                stringBuilder.AppendLine($"<b>{ Resources.ManikinInfo_MainFirmware }</b>");
                // The ?. makes a missing firmware version produce an empty line instead of an
                // exception.
                stringBuilder.AppendLine(headFirmwareVersion?.ToString());
                stringBuilder.AppendLine(string.Empty);

                // Guideline limits are read from the device only in debug mode, which adds one
                // more device read before the dialog appears.
                if (IsDebug)
                {
                    stringBuilder.AppendLine(string.Empty);

                    var guideline = await device.ReadCurrentGuidelineAsync();
                    stringBuilder.AppendLine("Compression:");
                    stringBuilder.AppendLine($" * Lower Limit - {guideline.GuidelineDetails.CompressionRateMin}");
                    stringBuilder.AppendLine($" * Upper Limit - {guideline.GuidelineDetails.CompressionRateMax}");
                    stringBuilder.AppendLine(string.Empty);
                    stringBuilder.AppendLine("Ventilation:");
                    stringBuilder.AppendLine($" * Cpr Rate Upper Limit  - {guideline.GuidelineDetails.VentilationRateMaxDuringCpr}");
                    stringBuilder.AppendLine($" * Cpr Rate Lower Limit  - {guideline.GuidelineDetails.VentilationRateMinDuringCpr}");
                    stringBuilder.AppendLine(string.Empty);
                    stringBuilder.AppendLine($" * TwoRescuerCpr Rate Upper Limit  - {guideline.GuidelineDetails.VentilationRateMaxDuringTwoRescuerCpr}");
                    stringBuilder.AppendLine($" * TwoRescuerCpr Rate Lower Limit  - {guideline.GuidelineDetails.VentilationRateMinDuringTwoRescuerCpr}");
                    stringBuilder.AppendLine(string.Empty);
                    stringBuilder.AppendLine($" * VentilationsOnly Rate Upper Limit  - {guideline.GuidelineDetails.VentilationRateMaxForVentilationsOnly}");
                    stringBuilder.AppendLine($" * VentilationsOnly Rate Lower Limit  - {guideline.GuidelineDetails.VentilationRateMinForVentilationsOnly}");
                    stringBuilder.AppendLine($" * Min Volueme - {guideline.GuidelineDetails.VentilationVolumeMin}");
                    stringBuilder.AppendLine($" * Max Volume  - {guideline.GuidelineDetails.VentilationVolumeMax}");
                    stringBuilder.AppendLine(string.Empty);
                }

                // Because this call is awaited, the following analytics event is tracked only
                // after it completes; if an earlier step throws, no dialog is shown.
                await DialogService.ShowComfirmAsync(Resources.ManikinsView_Manikin_Info,
                    stringBuilder.ToString(), Resources.Okay, AlertObjectViewType.Manikin);

                AnalyticProvider.TrackEvent("Manikins", Zalrevel.Events.Models.Enums.InteractionType.Action,
                "Manikin Info Button", Zalrevel.Events.Models.Enums.EventType.Info);
            }
            catch(Exception exception)
            {
                // Failures inside the try block are reported here and not rethrown, so the method
                // completes normally after logging them.
                CrashAnalyticsService.Instance.TrackError(exception);
            }
        }
    }
}
