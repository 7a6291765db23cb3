/*
 * Routes guideline configuration, limit reads and hand-position/pre-ventilation settings for a
 * manikin to a BLE or a USB implementation, choosing BLE whenever the manikin's BleDevice is
 * non-null and USB otherwise. Both implementations are built once in the constructor from the
 * injected settings service, with the USB one also given the runtime values service, and are
 * reused for every call. Guideline writes catch and report their exceptions, while the other two
 * operations hand the transport's task straight back to the caller.
 */
using System;
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Guidelines.Ble;
using SkillReporter.Core.Services.Guidelines.Usb;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Guidelines
{
    public class GuidelinesService : IGuidelinesService
    {
        private readonly BleGuidelinesService bleGuidelinesService;
        private readonly UsbGuidelinesService usbGuidelinesService;

        public GuidelinesService(ISettingService settingService, IRuntimeValuesService runtimeValuesService)
        {
            bleGuidelinesService = new BleGuidelinesService(settingService);
            usbGuidelinesService = new UsbGuidelinesService(settingService, runtimeValuesService);
        }

        /// <summary>
        /// Returns the task from AttemptToWriteGuideline directly, so callers await the try/catch
        /// wrapper and do not see its exceptions.
        /// </summary>
        public Task SetGuidelineAsync(ManikinDevice manikin, GuidelineType guideline)
        {
            return AttemptToWriteGuideline(manikin, guideline);
        }

        private async Task AttemptToWriteGuideline(ManikinDevice manikin, GuidelineType guideline)
        {
            try
            {
                // Each case repeats the same BLE-or-USB test on every call, so the transport
                // follows whatever BleDevice holds at that moment.
                switch (guideline)
                {
                    case GuidelineType.Aha:
                        if (manikin.BleDevice != null)
                        {
                            await bleGuidelinesService.ConfigureAHAGuideline(manikin);
                        }
                        else
                        {
                            await usbGuidelinesService.ConfigureAHAGuideline(manikin);
                        }
                        break;
                    case GuidelineType.Erc:
                        if (manikin.BleDevice != null)
                        {
                            await bleGuidelinesService.ConfigureERCGuideline(manikin);
                        }
                        else
                        {
                            await usbGuidelinesService.ConfigureERCGuideline(manikin);
                        }
                        break;
                    case GuidelineType.Srfac:
                        if (manikin.BleDevice != null)
                        {
                            await bleGuidelinesService.ConfigureSRFACGuideline(manikin);
                        }
                        else
                        {
                            await usbGuidelinesService.ConfigureSRFACGuideline(manikin);
                        }
                        break;
                    case GuidelineType.Custom:
                        if (manikin.BleDevice != null)
                        {
                            await bleGuidelinesService.ConfigureCustomGuideline(manikin);
                        }
                        else
                        {
                            await usbGuidelinesService.ConfigureCustomGuideline(manikin);
                        }
                        break;
                    default:
                        // An unlisted GuidelineType ends up here, and the catch below reports this
                        // throw instead of passing it to the caller.
                        throw new ArgumentException(nameof(guideline));
                }
            }
            catch (Exception e)
            {
                // Any failure, including a null manikin or a transport error, is logged through
                // the crash analytics singleton and the task then completes normally, so a failed
                // write looks like success to the caller.
                CrashAnalyticsService.Instance.TrackError(e);
            }
        }

        public Task<LimitsSettingsModel> GetLimitsAsync(ManikinDevice manikin)
        {
            // Unlike guideline writes, errors here are not caught, and a null manikin throws
            // before any task is returned.
            return manikin.BleDevice != null ? bleGuidelinesService.GetLimitsAsync(manikin) : usbGuidelinesService.GetLimitsAsync(manikin);
        }

        public Task SetHandPositionAndPreVentilation(ManikinDevice manikin, bool handPositionEnabled, bool preVentilationEnabled)
        {
            // The same transport choice as above, with both flags passed unchanged and no error
            // handling.
            return manikin.BleDevice != null ? 
                bleGuidelinesService.SetHandPositionAndPreVentilation(manikin, handPositionEnabled, preVentilationEnabled) : 
                usbGuidelinesService.SetHandPositionAndPreVentilation(manikin, handPositionEnabled, preVentilationEnabled);
        }
    }
}
