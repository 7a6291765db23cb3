/*
 * Reads CPR training limits from a connected manikin over BLE and writes guideline settings back
 * to it, taking the user's choices from the shared settings service. GetLimitsAsync makes sure the
 * device's active guideline is loaded and then builds a limits model from its details and from the
 * compression depth characteristic. The Configure methods each activate a guideline, official or
 * custom, and then overwrite selected characteristics: feedback overrides, compression depth, and
 * compression and ventilation counts. Activation comes before the helpers that fall back to the
 * device's active guideline details. Little firmware takes a reduced path that writes inactivity
 * and compression count characteristics instead of depth.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble.CharacteristicAccess;
using Zalrevel.Ble.Guidelines;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Ble.ServiceDefinitions.Guideline;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Guidelines.Ble.Configurations
{
    /// <summary>
    /// Base class for guideline configuration; its public Configure methods are virtual so
    /// subclasses can change how a guideline is applied.
    /// </summary>
    internal abstract class BaseGuidelinesConfiguration
    {
        /// <summary>
        /// Supplies the per-family settings (adult, child, baby), the feedback toggles, the learner
        /// flag and the chest compression target used throughout.
        /// </summary>
        private readonly ISettingService settingService;
        public BaseGuidelinesConfiguration(ISettingService settingService)
        {
            this.settingService = settingService;
        }

        /// <summary>
        /// Builds the limits model from the device; returns null when the device has no guideline
        /// status characteristic, so callers must handle a null result.
        /// </summary>
        public async Task<LimitsSettingsModel> GetLimitsAsync(ManikinDevice manikin)
        {
            var bleDevice = manikin.BleDevice;

            if (!await GuidelinesServiceDefinition.Status.HasCharacteristicAsync(bleDevice)) return null;

            // Guidelines are read only when none is active yet, because every limit below
            // dereferences ActiveGuideline.Details.
            if (bleDevice.ActiveGuideline is null)
                _ = await bleDevice.ReadGuidelinesAsync();


            // Fills bleDevice.VentilationDetection, which is used as the minimum value for
            // ventilation event detection below.
            await bleDevice.ReadCompressionAndVentilationDetectionAsync();

            // Each MaxLimit is the sum of the lower and upper limits, for example a 500 to 600 ml
            // ventilation volume range gives a MaxLimit of 1100.
            var limits = new LimitsSettingsModel
            {
                VentilationLimits =
                {
                    MinimumValueForEventDetection = bleDevice.VentilationDetection,
                    LowerLimit = bleDevice.ActiveGuideline.Details.VentilationVolumeGuideline_MinVentilationVolumeInMl,
                    UpperLimit = bleDevice.ActiveGuideline.Details.VentilationVolumeGuideline_MaxVentilationVolumeInMl,
                    MaxLimit = (bleDevice.ActiveGuideline.Details.VentilationVolumeGuideline_MinVentilationVolumeInMl
                          + bleDevice.ActiveGuideline.Details.VentilationVolumeGuideline_MaxVentilationVolumeInMl)
                },
                VentilationRateLimits = new Limits
                {
                    LowerLimit = bleDevice.ActiveGuideline.Details.VentilationRateGuideline_LowerLimit,
                    UpperLimit = bleDevice.ActiveGuideline.Details.VentilationRateGuideline_UpperLimit,
                    MaxLimit = (bleDevice.ActiveGuideline.Details.VentilationRateGuideline_LowerLimit + bleDevice.ActiveGuideline.Details.VentilationRateGuideline_UpperLimit)
                },
                CompressionRateLimits = new Limits
                {
                    LowerLimit = bleDevice.ActiveGuideline.Details.CompressionRateGuideline_LowerLimit,
                    UpperLimit = bleDevice.ActiveGuideline.Details.CompressionRateGuideline_UpperLimit,
                    MaxLimit = (bleDevice.ActiveGuideline.Details.CompressionRateGuideline_LowerLimit + bleDevice.ActiveGuideline.Details.CompressionRateGuideline_UpperLimit)
                }
            };

            // Compression depth limits come from the dedicated characteristic, not from the active
            // guideline details, so values written earlier by
            // ConfigureCompressionDepthGuidelineAsync show up here.
            var compressionGuideline = await GuidelinesServiceDefinition.CompressionDepth.ReTryReadAsync(bleDevice, false);

            limits.DisableScorePenaltyOnToDeep = compressionGuideline.DisableScorePenaltyOnToDeep;
            // Unlike the other limits, the compression MaxLimit is fixed at 70 rather than derived
            // from the lower and upper limits.
            limits.CompressionLimits = new Limits
            {
                LowerLimit = compressionGuideline.LowerLimit,
                UpperLimit = compressionGuideline.UpperLimit,
                MaxLimit = 70
            };

            limits.CompressionInactivity = new CompressionInactivityGuideline
            {
                WarningFeedbackTimeoutInSeconds = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_WarningFeedbackTimeoutInSeconds,
                ModerateAlertFeedbackTimeoutInSeconds = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_ModerateAlertFeedbackTimeoutInSeconds,
                HighAlertFeedbackTimeoutInSeconds = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_HighAlertFeedbackTimeoutInSeconds,
                MinorAlertFeedbackTimeoutInSeconds = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_MinorAlertFeedbackTimeoutInSeconds,
                MinimumAcceptedFlowTimePercentageForTwoRescuerCpr = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForTwoRescuerCpr,
                MinimumAcceptedFlowTimePercentageForSingleRescuerCpr = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForSingleRescuerCpr,
                MinimumAcceptedFlowTimePercentageForCompressionsOnly = bleDevice.ActiveGuideline.Details.CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForCompressionsOnly,
            };

            // The CPR inactivity configuration is written only on devices that expose that
            // characteristic; others skip it with no error.
            if (await SessionServiceDefinition.CprInactivityConfiguration.HasCharacteristicAsync(bleDevice))
                await SessionServiceDefinition.CprInactivityConfiguration.WriteAsync(bleDevice, true, true);

            return limits;
        }

        /// <summary>
        /// Starts from the AHA guideline's details, applies the per-family settings to them, then
        /// activates the result as a custom guideline under the AHA organisation.
        /// </summary>
        public virtual async Task ConfigureCustomGuideline(ManikinDevice manikin)
        {
            var guideline = (await manikin.BleDevice.ReadGuidelinesAsync())
                .FirstOrDefault(g => g.Description.Organization == GuidelinesOrganisation.AHA)
                ?.Details
                .ToCustomGuidelineDetails();

            bool hasPreVentilation = false;

            // Family types other than Anne, Junior and Baby leave the guideline unchanged and keep
            // hasPreVentilation false.
            if (manikin.FamilyType == ManikinFamilyType.Anne)
            {
                settingService.AdultSetting.SetCompressionDepthGuideline(guideline);
                settingService.AdultSetting.SetVentilationVolumeGuideline(guideline);
                settingService.AdultSetting.SetCompressionCountGuideline(guideline);
                settingService.AdultSetting.SetVentilationCountGuideline(guideline);
                settingService.AdultSetting.SetCompressionRateGuideline(guideline);

                hasPreVentilation = settingService.AdultSetting.HasPreVentilation;
            }
            else if (manikin.FamilyType == ManikinFamilyType.Junior)
            {
                settingService.ChildSetting.SetCompressionDepthGuideline(guideline);
                settingService.ChildSetting.SetVentilationVolumeGuideline(guideline);
                settingService.ChildSetting.SetCompressionCountGuideline(guideline);
                settingService.ChildSetting.SetVentilationCountGuideline(guideline);
                settingService.ChildSetting.SetCompressionRateGuideline(guideline);

                hasPreVentilation = settingService.ChildSetting.HasPreVentilation;
            }
            else if (manikin.FamilyType == ManikinFamilyType.Baby)
            {
                settingService.BabySetting.SetCompressionDepthGuideline(guideline);
                settingService.BabySetting.SetVentilationVolumeGuideline(guideline);
                settingService.BabySetting.SetCompressionCountGuideline(guideline);
                settingService.BabySetting.SetVentilationCountGuideline(guideline);
                settingService.BabySetting.SetCompressionRateGuideline(guideline);

                hasPreVentilation = settingService.BabySetting.HasPreVentilation;
            }

            // Set after the family-specific setters so the global hand position toggle decides
            // this flag.
            guideline.CompressionHandPosition = settingService.HasHandPositionFeedbackTurnOn;

            await manikin.BleDevice.ActivateCustomGuidelineAsync(guideline, GuidelinesOrganisation.AHA);
            // Feedback overrides are written after activation so they are applied on top of the
            // newly active custom guideline.
            await ChangeHandPositionAndPreVentilationFeedbackAsync(manikin, settingService.HasHandPositionFeedbackTurnOn, hasPreVentilation);
        }

        /// <summary>
        /// Activates the official AHA guideline, then narrows its compression depth range and
        /// applies counts suited to the firmware.
        /// </summary>
        public virtual async Task ConfigureSRFACGuideline(ManikinDevice manikin)
        {
            await manikin.BleDevice.ActivateOfficialGuidelineAsync(GuidelinesOrganisation.AHA);

            // Only LowerLimit and UpperLimit of the value read here are used; they are passed on
            // explicitly to the depth helper.
            var compressionDepthGuideline = await GuidelinesServiceDefinition.CompressionDepth.ReadAsync(manikin.BleDevice);

            compressionDepthGuideline.UpperLimit = manikin.BleDevice.ActiveGuideline.Details.CompressionDepthGuideline_UpperLimit;

            // Non-Baby manikins get a lower depth limit of 40 while Baby keeps the value read from
            // the device.
            if (manikin.FamilyType != ManikinFamilyType.Baby)
                compressionDepthGuideline.LowerLimit = 40;
            await ChangeHandPositionAndPreVentilationFeedbackAsync(manikin, settingService.HasHandPositionFeedbackTurnOn, settingService.HasPreVentilationTurnedOn);
            // Too-deep penalties stay enabled here. On Little firmware the helper returns early,
            // so no depth is written for those devices.
            await ConfigureCompressionDepthGuidelineAsync(manikin,
                                                          tooDeepCompressionsEnabled: true,
                                                          lowerLimit: compressionDepthGuideline.LowerLimit,
                                                          upperLimit: compressionDepthGuideline.UpperLimit);
            if (manikin.DeviceFirmwareType == DeviceFirmwareType.Little)
            {
                await ConfigureLittleCompressionVentilationCountAsync(manikin, GuidelinesOrganisation.AHA);
            }
            else
            {
                await ConfigureCompressionVentilationCountAsync(manikin);
            }
        }

        /// <summary>
        /// Activation must come first: the depth helper below, called without limits, copies them
        /// from the active guideline details.
        /// </summary>
        public virtual async Task ConfigureAHAGuideline(ManikinDevice manikin)
        {
            await manikin.BleDevice.ActivateOfficialGuidelineAsync(GuidelinesOrganisation.AHA);
            await ChangeHandPositionAndPreVentilationFeedbackAsync(manikin, settingService.HasHandPositionFeedbackTurnOn, settingService.HasPreVentilationTurnedOn);

            await ConfigureCompressionVentilationCountAsync(manikin);
            // Passing false sets DisableScorePenaltyOnToDeep to true, so too-deep compressions are
            // not penalised.
            await ConfigureCompressionDepthGuidelineAsync(manikin, false);
        }

        /// <summary>
        /// Path for Little firmware: pre-ventilation, then inactivity and compression counts, then
        /// a final write of the value 1 to the guideline activation characteristic.
        /// </summary>
        public virtual async Task ConfigureLittleGuideline(ManikinDevice manikin, GuidelinesOrganisation guidelineType = GuidelinesOrganisation.AHA)
        {
            await ChangeLittlesPreVentilationAsync(manikin, settingService.HasHandPositionFeedbackTurnOn, settingService.HasPreVentilationTurnedOn);

            await ConfigureLittleCompressionVentilationCountAsync(manikin, guidelineType);

            await GuidelinesServiceDefinition.Activation.WriteAsync(manikin.BleDevice, 1, true);
        }

        /// <summary>
        /// Builds a custom guideline from the AHA details with hand position feedback and the
        /// too-deep penalty forced on, and counts taken from the CPR type in settings.
        /// </summary>
        public virtual async Task ConfigureERCGuideline(ManikinDevice manikin)
        {
            var guideline = (await manikin.BleDevice.ReadGuidelinesAsync())
                .FirstOrDefault(g => g.Description.Organization == GuidelinesOrganisation.AHA)
                ?.Details
                .ToCustomGuidelineDetails();

            guideline.CompressionHandPosition = true;
            guideline.CompressionDepthGuideline_DisableScorePenaltyOnToDeep = false;

            (int compressions, int ventilations) = manikin.FamilyType.CprTypeFromSettingsByDeviceType(settingService).GetCompressionVentilationNumbers();

            // Convert.ToByte throws OverflowException for counts outside 0 to 255; the same
            // compression count goes to all three CPR modes.
            guideline.CompressionCountGuideline_MinimumNumberOfCompressionsPerCycleForCompressionsOnly = Convert.ToByte(compressions);
            guideline.CompressionCountGuideline_NumberOfCompressionsPerCycleForSingleRescuerCpr = Convert.ToByte(compressions);
            guideline.CompressionCountGuideline_NumberOfCompressionsPerCycleForTwoRescuerCpr = Convert.ToByte(compressions);

            guideline.VentilationCountGuideline_MinimumNumberOfVentilationsForVentilationsOnly = Convert.ToByte(ventilations);
            guideline.VentilationCountGuideline_NumberOfVentilationsPerCycleForSingleRescuerCpr = Convert.ToByte(ventilations);
            guideline.VentilationCountGuideline_NumberOfVentilationsPerCycleForTwoRescuerCpr = Convert.ToByte(ventilations);

            await manikin.BleDevice.ActivateCustomGuidelineAsync(guideline, GuidelinesOrganisation.AHA);
            await ChangeHandPositionAndPreVentilationFeedbackAsync(manikin, settingService.HasHandPositionFeedbackTurnOn, settingService.HasPreVentilationTurnedOn);

            // Runs after activation so the depth limits it copies come from the custom guideline
            // just written.
            await ConfigureCompressionDepthGuidelineAsync(manikin, true);
        }

        /// <summary>
        /// Family-specific pre-ventilation change: Anne is left untouched, Junior gets only its
        /// pre-ventilation guideline switched, and Baby gets the full feedback override; any other
        /// family type does nothing.
        /// </summary>
        public async Task ChangeLittlesPreVentilationAsync(ManikinDevice manikin, bool handPositionEnabled, bool preVentilationEnabled)
        {
            switch (manikin.FamilyType)
            {
                case ManikinFamilyType.Anne:
                    return;
                case ManikinFamilyType.Junior:
                    {
                        // Read-modify-write, so the other fields of the pre-ventilation guideline
                        // keep their device values.
                        var guideline = await GuidelinesServiceDefinition.PreVentilationGuideline.ReadAsync(manikin.BleDevice);

                        guideline.PreVentilationUsage = preVentilationEnabled ? PreVentilationsUsageCommand.On : PreVentilationsUsageCommand.Off;

                        await GuidelinesServiceDefinition.PreVentilationGuideline.WriteAsync(manikin.BleDevice, guideline);
                    }
                    break;
                case ManikinFamilyType.Baby:
                    await ChangeHandPositionAndPreVentilationFeedbackAsync(manikin, handPositionEnabled, preVentilationEnabled);
                    break;
            }
        }

        /// <summary>
        /// Writes the BLS client override settings for non-Anne manikins, starting from the current
        /// overrides and the device defaults.
        /// </summary>
        public async Task ChangeHandPositionAndPreVentilationFeedbackAsync(ManikinDevice manikin, bool handPositionEnabled, bool preVentilationEnabled)
        {
            if (manikin.FamilyType == ManikinFamilyType.Anne)
                return;

            var device = manikin.BleDevice;
            var defaultSettings = await GuidelinesServiceDefinition.BlsDefaultSettings.ReTryReadAsync(device);
            var settings = await GuidelinesServiceDefinition.BlsClientOverrideSettings.ReTryReadAsync(device);

            // The requested hand position value is applied only when the device reports it as
            // writable; otherwise the device default is kept.
            settings.IsHandPositionScoringEnabled = defaultSettings.IsHandPositionScoringWritable ? handPositionEnabled : defaultSettings.IsHandPositionScoringEnabledByDefault;

            // Enabling marks pre-ventilations as Required, while disabling falls back to the
            // device default rather than Off.
            settings.PreVentilationsUsage = preVentilationEnabled ? PreVentilationsUsageCommand.Required : defaultSettings.PreVentilationsUsageByDefault;
            // Inflation time and shallow ventilation volume scoring are reset to device defaults
            // on every call, discarding earlier overrides.
            settings.IsInflationTimeScoringEnabled = defaultSettings.IsInflationTimeScoringEnabledByDefault;
            settings.IsVentilationVolumeShallowScoringEnabled = defaultSettings.IsVentilationVolumeShallowScoringEnabledByDefault;

            await GuidelinesServiceDefinition.BlsClientOverrideSettings.ReTryWriteAsync(device, settings);
        }

        #region Helpers

        /// <summary>
        /// Read-modify-write of the compression depth characteristic; when no limits are given they
        /// are copied from the active guideline, so a guideline must already be active.
        /// </summary>
        private async Task ConfigureCompressionDepthGuidelineAsync(ManikinDevice manikin, bool tooDeepCompressionsEnabled, int? lowerLimit = null, int? upperLimit = null)
        {
            // Devices with Little firmware are skipped entirely.
            if (manikin.DeviceFirmwareType == DeviceFirmwareType.Little) return;
            //Compression Depth
            var device = manikin.BleDevice;

            var compressionDepthGuideline = await GuidelinesServiceDefinition.CompressionDepth.ReTryReadAsync(device);

            // The flag is inverted: enabling too-deep compressions means not disabling the score
            // penalty.
            compressionDepthGuideline.DisableScorePenaltyOnToDeep = !tooDeepCompressionsEnabled;
            compressionDepthGuideline.LowerLimit = lowerLimit.HasValue ? Convert.ToByte(lowerLimit.Value) : device.ActiveGuideline.Details.CompressionDepthGuideline_LowerLimit;
            compressionDepthGuideline.UpperLimit = lowerLimit.HasValue ? Convert.ToByte(upperLimit.Value) : device.ActiveGuideline.Details.CompressionDepthGuideline_UpperLimit;

            await GuidelinesServiceDefinition.CompressionDepth.ReTryWriteAsync(device, compressionDepthGuideline);
        }

        /// <summary>
        /// Configures inactivity flow time and compression counts for Little firmware; Anne
        /// manikins are skipped.
        /// </summary>
        private async Task ConfigureLittleCompressionVentilationCountAsync(ManikinDevice manikin,
                                                                           GuidelinesOrganisation guidelineType)
        {
            if (manikin.FamilyType == ManikinFamilyType.Anne) return;

            var device = manikin.BleDevice;
            var compressionInactivityConfigModel = await GuidelinesServiceDefinition.CompressionInactivity.ReTryReadAsync(device);

            // The single rescuer flow time threshold defaults to 70 percent; only Junior drops it
            // to 60, when two rescuers are targeted or ERC is requested.
            compressionInactivityConfigModel.MinimumAcceptedFlowTimePercentageForSingleRescuerCpr = Convert.ToByte(70);
            if (manikin.FamilyType == ManikinFamilyType.Junior)
            {
                if (settingService.ChestCompressionTarget == ChestCompressionTargetType.TwoRescuers || guidelineType == GuidelinesOrganisation.ERC)
                {
                    compressionInactivityConfigModel.MinimumAcceptedFlowTimePercentageForSingleRescuerCpr = Convert.ToByte(60);
                }
            }
            // Written before the compression count, so a failure in the count step leaves the new
            // inactivity threshold on the device.
            await GuidelinesServiceDefinition.CompressionInactivity.WriteAsync(device, compressionInactivityConfigModel, true);

            // Learners and non-ERC cases use 30:2 for a single rescuer target and 15:2 otherwise;
            // non-learners on ERC with Baby or Junior always get 15:2.
            var cprType = CprType.To30_2;

            if (settingService.IsLearnerUser)
            {
                cprType = settingService.ChestCompressionTarget == ChestCompressionTargetType.SingleRescuer ? CprType.To30_2 : CprType.To15_2;
            }
            else
            {
                if (guidelineType == GuidelinesOrganisation.ERC && (manikin.FamilyType == ManikinFamilyType.Baby || manikin.FamilyType == ManikinFamilyType.Junior))
                {
                    cprType = CprType.To15_2;
                }
                else
                {
                    cprType = settingService.ChestCompressionTarget == ChestCompressionTargetType.SingleRescuer ? CprType.To30_2 : CprType.To15_2;
                }
            }

            var (compressions, ventilations) = cprType.GetCompressionVentilationNumbers();
            // Only the compression count characteristic is changed here, for both single and two
            // rescuer CPR; for example 15:2 writes 15 to both.
            var littleCompressionGuideline = await GuidelinesServiceDefinition.CompressionCount.ReTryReadAsync(device);
            littleCompressionGuideline.NumberOfCompressionsPerCycleForSingleRescuerCpr = Convert.ToByte(compressions);
            littleCompressionGuideline.NumberOfCompressionsPerCycleForTwoRescuerCpr = Convert.ToByte(compressions);

            await GuidelinesServiceDefinition.CompressionCount.ReTryWriteAsync(device, littleCompressionGuideline);
        }

        /// <summary>
        /// Derives the CPR type from the settings for the manikin family and writes its numbers to
        /// every per-cycle and minimum field, compressions first, then ventilations.
        /// </summary>
        private async Task ConfigureCompressionVentilationCountAsync(ManikinDevice manikin)
        {
            var cprType = manikin.FamilyType.CprTypeFromSettingsByDeviceType(settingService);
            var device = manikin.BleDevice;

            var (compressions, ventilations) = cprType.GetCompressionVentilationNumbers();

            var compressionCountGuideline = await GuidelinesServiceDefinition.CompressionCount.ReTryReadAsync(device);

            compressionCountGuideline.NumberOfCompressionsPerCycleForSingleRescuerCpr = Convert.ToByte(compressions);
            compressionCountGuideline.NumberOfCompressionsPerCycleForTwoRescuerCpr = Convert.ToByte(compressions);
            compressionCountGuideline.MinimumNumberOfCompressionsPerCycleForCompressionsOnly = Convert.ToByte(compressions);

            // Both characteristics are read before either is written, so a read failure leaves the
            // device unchanged.
            var ventilationCountGuideline = await GuidelinesServiceDefinition.VentilationCount.ReTryReadAsync(device);

            ventilationCountGuideline.NumberOfVentilationsPerCycleForSingleRescuerCpr = Convert.ToByte(ventilations);
            ventilationCountGuideline.NumberOfVentilationsPerCycleForTwoRescuerCpr = Convert.ToByte(ventilations);
            ventilationCountGuideline.MinimumNumberOfVentilationsForVentilationsOnly = Convert.ToByte(ventilations);

            await GuidelinesServiceDefinition.CompressionCount.ReTryWriteAsync(device, compressionCountGuideline);
            await GuidelinesServiceDefinition.VentilationCount.ReTryWriteAsync(device, ventilationCountGuideline);
        }

        /// <summary>
        /// Looks up the pre-ventilation setting for the family mapped from the device type; Anne
        /// and Junior return their own setting, Baby returns the baby setting, and any other family
        /// returns false.
        /// </summary>
        private bool HasPreVentilation(Zalrevel.Ble.Device device)
        {
            var manikinType = device.DeviceType.ToManikinFamily();

            if (manikinType == ManikinFamilyType.Anne)
            {
                return settingService.AdultSetting.HasPreVentilation;
            }
            else if (manikinType == ManikinFamilyType.Junior)
            {
                return settingService.ChildSetting.HasPreVentilation;
            }

            return manikinType == ManikinFamilyType.Baby && settingService.BabySetting.HasPreVentilation;
        }

        #endregion
    }
}
