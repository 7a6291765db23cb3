/*
 * Reads and writes CPR guideline settings on a manikin over its USB device. GetLimitsAsync reads
 * the device's current guideline and active CPR protocol, and turns them into the limit ranges
 * used for feedback. Each of the other public methods reads the device's available guidelines and
 * edits one of them, using fixed values, the setting service or its own arguments. It then writes
 * the guideline back and sends the hand-position scoring flag. Each write path sends the guideline
 * first and the hand-position command second.
 */
using System;
using System.Linq;
using Zalrevel.Usb;
using System.Threading.Tasks;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Commands;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using Zalrevel.Usb.Messages.Replies;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Guidelines.Usb
{
    public class UsbGuidelinesService
    {
        private readonly ISettingService settingService;
        /// <summary>
        /// Only ConfigureCustomGuideline reads this, to get the current resuscitation protocol.
        /// </summary>
        private readonly IRuntimeValuesService runtimeValues;

        public UsbGuidelinesService(ISettingService settingService, IRuntimeValuesService runtimeValuesService)
        {
            this.settingService = settingService;
            runtimeValues = runtimeValuesService;
        }

        /// <summary>
        /// Makes two device round trips, one to read the guideline and one to read the active
        /// protocol. For each range, MaxLimit is the sum of the lower and upper bounds; for
        /// example, a compression rate of 100 to 120 gives a MaxLimit of 220.
        /// </summary>
        public async Task<LimitsSettingsModel> GetLimitsAsync(ManikinDevice manikin)
        {
            var limits = new LimitsSettingsModel();
            // These defaults stay in place only when the reply's protocol matches none of the
            // switch cases below.
            var ventilationRateLimits = new Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits
            {
                LowerLimit = 4,
                UpperLimit = 12,
                MaxLimit = 16
            };

            var guideline = await manikin.UsbDevice.ReadCurrentGuidelineAsync();
            limits.VentilationLimits.MinimumValueForEventDetection = guideline.GuidelineDetails.VentilationDetectVolume;
            limits.VentilationLimits.LowerLimit = guideline.GuidelineDetails.VentilationVolumeMin;
            limits.VentilationLimits.UpperLimit = guideline.GuidelineDetails.VentilationVolumeMax;
            // This must come after the two bounds above are set, because it is derived from them;
            // for example, 500 and 600 give 1100.
            limits.VentilationLimits.MaxLimit = limits.VentilationLimits.LowerLimit + limits.VentilationLimits.UpperLimit;

            // Asks the device for its active CPR protocol, which decides which ventilation rate
            // pair from the guideline applies.
            var reply = await manikin.UsbDevice.WriteAsync<RplCprProtocolCtrl>(new CmdCprProtocolCtrl());

            // There is no default branch, so an unlisted protocol keeps the 4 to 12 defaults.
            switch (reply.CprProtocol)
            {
                case CprProtocol._30_2:
                case CprProtocol.HandOnly:
                case CprProtocol.Prerecorded:
                    ventilationRateLimits.LowerLimit = guideline.GuidelineDetails.VentilationRateMinDuringCpr;
                    ventilationRateLimits.UpperLimit = guideline.GuidelineDetails.VentilationRateMaxDuringCpr;
                    break;
                case CprProtocol.VentilationsOnly:
                    ventilationRateLimits.LowerLimit = guideline.GuidelineDetails.VentilationRateMinForVentilationsOnly;
                    ventilationRateLimits.UpperLimit = guideline.GuidelineDetails.VentilationRateMaxForVentilationsOnly;
                    break;
                case CprProtocol.TwoRescuer:
                    ventilationRateLimits.LowerLimit = guideline.GuidelineDetails.VentilationRateMinDuringTwoRescuerCpr;
                    ventilationRateLimits.UpperLimit = guideline.GuidelineDetails.VentilationRateMaxDuringTwoRescuerCpr;
                    break;
            }

            // This is recomputed after the switch so that it follows whichever bounds were chosen;
            // with the defaults it is 4 + 12 = 16, the same as the initializer.
            ventilationRateLimits.MaxLimit = ventilationRateLimits.LowerLimit + ventilationRateLimits.UpperLimit;
            limits.VentilationRateLimits = ventilationRateLimits;

            limits.CompressionRateLimits = new Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits
            {
                LowerLimit = guideline.GuidelineDetails.CompressionRateMin,
                UpperLimit = guideline.GuidelineDetails.CompressionRateMax,
                MaxLimit = guideline.GuidelineDetails.CompressionRateMin + guideline.GuidelineDetails.CompressionRateMax
            };

            limits.CompressionLimits = new Zalrevel.LifeDesign.XamarinQcpr.Components.Common.Limits
            {
                MinimumValueForEventDetection = guideline.GuidelineDetails.CompressionDetectDepth,
                LowerLimit = guideline.GuidelineDetails.CompressionDepthMin,
                UpperLimit = guideline.GuidelineDetails.CompressionDepthMax,
                MaxLimit = guideline.GuidelineDetails.CompressionDepthMin + guideline.GuidelineDetails.CompressionDepthMax
            };

            return limits;
        }

        public async Task ConfigureSRFACGuideline(ManikinDevice manikin)
        {
            // Requires the device to list at least one guideline whose id contains "AHA"; the
            // null-forgiving operator only silences the compiler.
            var guidelines = await manikin.UsbDevice.ReadAvailableGuidelinesAsync();

            var guideline = guidelines.FirstOrDefault(g => g.GuidelineId.Contains("AHA"))!;

            guideline.GuidelineDetails.CompTooDeepSetting = GuidelinesCompressionTooDeepSetting.Off;
            guideline.GuidelineDetails.PreVentUsage = settingService.HasPreVentilationTurnedOn ? GuidelinesPreVentUsage.Auto : GuidelinesPreVentUsage.Off;

            // Every family except Baby gets its minimum compression depth set to 40; Baby keeps
            // the value from the device's guideline.
            if (manikin.FamilyType != ManikinFamilyType.Baby)
            {
                guideline.GuidelineDetails.CompressionDepthMin = 40;
            }

            guideline.GuidelineDetails.IsActive = true;
            
            // Only the edited details are sent, as a custom guideline, whereas
            // ConfigureAHAGuideline sends the whole guideline object.
            await manikin.UsbDevice.SetCustomGuidelineAsync(guideline.GuidelineDetails);
            await manikin.UsbDevice.WriteAsync(new CmdScoringHasHandPosition(settingService.HasHandPositionFeedbackTurnOn));
        }

        public async Task ConfigureCustomGuideline(ManikinDevice manikin)
        {
            // Requires the family to be Anne, Junior or Baby; any other family leaves this null,
            // and the reads below dereference it.
            ManikinSettingData setting = null;
            if (manikin.FamilyType == ManikinFamilyType.Anne)
            {
                setting = settingService.AdultSetting;
            }
            else if (manikin.FamilyType == ManikinFamilyType.Junior)
            {
                setting = settingService.ChildSetting;
            }
            else if (manikin.FamilyType == ManikinFamilyType.Baby)
            {
                setting = settingService.BabySetting;
            }

            var guidelines = await manikin.UsbDevice.ReadAvailableGuidelinesAsync();

            // The first available guideline serves as a template; any field not overwritten here
            // keeps the device's value.
            var guideline = guidelines.FirstOrDefault()!;

            // Setting values must fit the target types: the explicit byte cast keeps only the low
            // 8 bits, so 300 becomes 44, and the short casts below keep 16 bits.
            guideline.GuidelineDetails.CompressionDepthMin = (byte)setting.CompressionDepthFrom;
            guideline.GuidelineDetails.CompressionDepthMax = (byte)setting.CompressionDepthTo;

            guideline.GuidelineDetails.VentilationVolumeMin = (short)setting.VentilationVolumeFrom;
            guideline.GuidelineDetails.VentilationVolumeMax = (short)setting.VentilationVolumeTo;

            guideline.GuidelineDetails.CompressionRateMin = (byte)setting.LowerCompressionRate;
            guideline.GuidelineDetails.CompressionRateMax = (byte)setting.UpperCompressionRate;

            // The protocol comes from the runtime resuscitation type and the chest compression
            // target. Only the ventilation rate pair for that protocol is changed; the other pairs
            // keep their template values.
            var prot = runtimeValues.ResuscitationProtocolType.ToUsbCprProtocolEnum(settingService.ChestCompressionTarget);
            switch (prot)
            {
                case CprProtocol._30_2:
                case CprProtocol.HandOnly:
                case CprProtocol.Prerecorded:
                    guideline.GuidelineDetails.VentilationRateMinDuringCpr = (byte)setting.LowerVentilationRate;
                    guideline.GuidelineDetails.VentilationRateMaxDuringCpr = (byte)setting.UpperVentilationRate;
                    break;
                case CprProtocol.VentilationsOnly:
                    guideline.GuidelineDetails.VentilationRateMinForVentilationsOnly = (byte)setting.LowerVentilationRate;
                    guideline.GuidelineDetails.VentilationRateMaxForVentilationsOnly = (byte)setting.UpperVentilationRate;
                    break;
                case CprProtocol.TwoRescuer:
                    guideline.GuidelineDetails.VentilationRateMinDuringTwoRescuerCpr = (byte)setting.LowerVentilationRate;
                    guideline.GuidelineDetails.VentilationRateMaxDuringTwoRescuerCpr = (byte)setting.UpperVentilationRate;
                    break;
            }

            // Unlike the SRFAC and ERC paths, which always turn this off, this path uses Fail when
            // the family setting asks for it.
            guideline.GuidelineDetails.CompTooDeepSetting = setting.HasTooDeepCompressionsTurnOn ? GuidelinesCompressionTooDeepSetting.Fail : GuidelinesCompressionTooDeepSetting.Off;
            // Pre-ventilation comes from the per-family setting here, not from the global
            // HasPreVentilationTurnedOn flag.
            guideline.GuidelineDetails.PreVentUsage = setting.HasPreVentilation ? GuidelinesPreVentUsage.Auto : GuidelinesPreVentUsage.Off;

            guideline.GuidelineDetails.IsActive = true;

            await manikin.UsbDevice.SetCustomGuidelineAsync(guideline.GuidelineDetails);
            await manikin.UsbDevice.WriteAsync(new CmdScoringHasHandPosition(settingService.HasHandPositionFeedbackTurnOn));
        }

        public async Task ConfigureAHAGuideline(ManikinDevice manikin)
        {
            var guidelines = await manikin.UsbDevice.ReadAvailableGuidelinesAsync();

            // Needs an "AHA" guideline, as ConfigureSRFACGuideline does, but the only change it
            // makes is to mark that guideline active.
            var guideline = guidelines.FirstOrDefault(g => g.GuidelineId.Contains("AHA"))!;

            guideline.GuidelineDetails.IsActive = true;

            // Sends the existing guideline as a whole instead of sending its details as a custom
            // guideline.
            await manikin.UsbDevice.SetExistingGuidelineAsync(guideline);
            await manikin.UsbDevice.WriteAsync(new CmdScoringHasHandPosition(settingService.HasHandPositionFeedbackTurnOn));
        }

        public async Task ConfigureERCGuideline(ManikinDevice manikin)
        {
            var guidelines = await manikin.UsbDevice.ReadAvailableGuidelinesAsync();

            // The first available guideline is used, without any id filter.
            var guideline = guidelines.FirstOrDefault()!;

            guideline.GuidelineDetails.CompTooDeepSetting = GuidelinesCompressionTooDeepSetting.Off;

            (int CompressionsBetweenVentilations, int VentilationsBetweenCompressions) = manikin.FamilyType.CprTypeFromSettingsByDeviceType(settingService).GetCompressionVentilationNumbers();

            // Convert.ToByte throws an OverflowException for values outside 0 to 255, where the
            // casts in ConfigureCustomGuideline would wrap. The single-rescuer and two-rescuer
            // compression counts are given the same value.
            guideline.GuidelineDetails.CompressionsBetweenVentilations = Convert.ToByte(CompressionsBetweenVentilations);
            guideline.GuidelineDetails.CompressionsBetweenVentilationsTwoRescuer = Convert.ToByte(CompressionsBetweenVentilations);
            guideline.GuidelineDetails.VentilationsBetweenCompressions = Convert.ToByte(VentilationsBetweenCompressions);

            guideline.GuidelineDetails.IsActive = true;

            guideline.GuidelineDetails.PreVentUsage = settingService.HasPreVentilationTurnedOn ? GuidelinesPreVentUsage.Auto : GuidelinesPreVentUsage.Off;

            await manikin.UsbDevice.SetCustomGuidelineAsync(guideline.GuidelineDetails);
            await manikin.UsbDevice.WriteAsync(new CmdScoringHasHandPosition(settingService.HasHandPositionFeedbackTurnOn));
        }

        public async Task SetHandPositionAndPreVentilation(ManikinDevice manikin, bool handPositionEnabled, bool preVentilationEnabled)
        {
            var guidelines = await manikin.UsbDevice.ReadAvailableGuidelinesAsync();

            var guideline = guidelines.FirstOrDefault()!;

            // Only pre-ventilation is changed. IsActive is left as read from the device, and both
            // flags come from the caller, not from the setting service.
            guideline.GuidelineDetails.PreVentUsage = preVentilationEnabled ? GuidelinesPreVentUsage.Auto : GuidelinesPreVentUsage.Off;

            await manikin.UsbDevice.SetCustomGuidelineAsync(guideline.GuidelineDetails);
            await manikin.UsbDevice.WriteAsync(new CmdScoringHasHandPosition(handPositionEnabled));
        }
    }
}
