/*
 * Copies a manikin's settings into a Zalrevel.Ble CustomGuidelineDetails object field by field,
 * and picks a CPR ratio for a manikin family from the app settings. Each Set method mutates the
 * guideline it is given and returns nothing, so a caller builds one guideline and runs the setters
 * on it. The compression and ventilation count setters both derive their numbers from the same Cpr
 * value. The two CprType lookups differ: one uses fixed ratios and settings rules for Anne and
 * Junior, the other reads each family's own setting.
 */
using System;
using Zalrevel.Ble.Guidelines;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class ManikinSettingDataExtensions
    {
        /// <summary>
        /// The penalty flag is the inverse of the setting, so with too-deep compressions turned on
        /// the penalty stays enabled.
        /// </summary>
        public static void SetCompressionDepthGuideline(this ManikinSettingData settingData, CustomGuidelineDetails guideline)
        {
            guideline.CompressionDepthGuideline_DisableScorePenaltyOnToDeep = !settingData.HasTooDeepCompressionsTurnOn;
            // Convert.ToByte throws OverflowException if a depth falls outside 0 to 255.
            guideline.CompressionDepthGuideline_LowerLimit = Convert.ToByte(settingData.CompressionDepthFrom);
            guideline.CompressionDepthGuideline_UpperLimit = Convert.ToByte(settingData.CompressionDepthTo);
        }

        public static void SetVentilationVolumeGuideline(this ManikinSettingData settingData, CustomGuidelineDetails guideline)
        {
            // Volumes pass through Int16 before the ushort cast, so Convert.ToInt16 throws
            // OverflowException for a volume above 32767 before it reaches the cast.
            var volumeFrom = Convert.ToInt16(settingData.VentilationVolumeFrom);
            var volumeTo = Convert.ToInt16(settingData.VentilationVolumeTo);
            guideline.VentilationVolumeGuideline_MinVentilationVolumeInMl = (ushort)volumeFrom;
            guideline.VentilationVolumeGuideline_MaxVentilationVolumeInMl = (ushort)volumeTo;
        }

        public static void SetCompressionCountGuideline(this ManikinSettingData settingData, CustomGuidelineDetails guideline)
        {
            // Compressions per cycle are the first number of the CPR ratio: 30:2 gives 30, 15:2
            // and 15:1 give 15, 10:1 gives 10; any other value throws.
            var compressionCount = settingData.Cpr switch
            {
                CprType.To30_2 => 30,
                CprType.To15_2 or CprType.To15_1 => 15,
                CprType.To10_1 => 10,
                _ => throw new Exception($"Unknown Cpr Type {settingData.Cpr}")
            };

            // The same count goes into all three fields, so compressions-only, single-rescuer and
            // two-rescuer modes share one per-cycle figure; e.g. To15_2 writes 15 to each.
            guideline.CompressionCountGuideline_MinimumNumberOfCompressionsPerCycleForCompressionsOnly = (ushort)compressionCount;
            guideline.CompressionCountGuideline_NumberOfCompressionsPerCycleForSingleRescuerCpr = (byte)compressionCount;
            guideline.CompressionCountGuideline_NumberOfCompressionsPerCycleForTwoRescuerCpr = (byte)compressionCount;
        }
        public static void SetVentilationCountGuideline(this ManikinSettingData settingData, CustomGuidelineDetails guideline)
        {
            // Ventilations per cycle are the second number of the ratio: 2 for 30:2 and 15:2, 1
            // for 15:1 and 10:1; unknown values throw just as in the compression setter.
            var ventilationCount = settingData.Cpr switch
            {
                CprType.To30_2 => 2,
                CprType.To15_2 => 2,
                CprType.To15_1 or CprType.To10_1 => 1,
                _ => throw new Exception($"Unknown Cpr Type {settingData.Cpr}")
            };

            // As with compressions, one count feeds all three fields, e.g. To10_1 writes 1 to
            // each.
            guideline.VentilationCountGuideline_MinimumNumberOfVentilationsForVentilationsOnly = (ushort)ventilationCount;
            guideline.VentilationCountGuideline_NumberOfVentilationsPerCycleForSingleRescuerCpr = (byte)ventilationCount;
            guideline.VentilationCountGuideline_NumberOfVentilationsPerCycleForTwoRescuerCpr = (byte)ventilationCount;
        }
        public static void SetCompressionRateGuideline(this ManikinSettingData settingData, CustomGuidelineDetails guideline)
        {
            // Rates go straight to bytes, so Convert.ToByte throws OverflowException for a rate
            // outside 0 to 255.
            guideline.CompressionRateGuideline_LowerLimit = Convert.ToByte(settingData.LowerCompressionRate);
            guideline.CompressionRateGuideline_UpperLimit = Convert.ToByte(settingData.UpperCompressionRate);
        }

        /// <summary>
        /// Anne gets 30:2 whatever the settings say, Baby reads its ratio from BabySetting, and any
        /// other family, including Unknown, falls back to 30:2.
        /// </summary>
        public static CprType CprTypeFromSettingsByLittleDeviceType(this ManikinFamilyType familyType, ISettingService settingService)
        {
            if (familyType == ManikinFamilyType.Anne)
            {
                return CprType.To30_2;
            }

            if (familyType == ManikinFamilyType.Junior)
            {
                // Junior uses 15:2 unless the target is single rescuer under a non-ERC guideline;
                // e.g. SingleRescuer with Erc gives 15:2, SingleRescuer with any other guideline
                // gives 30:2, and any other target gives 15:2.
                return settingService.ChestCompressionTarget != ChestCompressionTargetType.SingleRescuer
                       || settingService.Guideline == GuidelineType.Erc
                    ? CprType.To15_2
                    : CprType.To30_2;
            }

            if (familyType == ManikinFamilyType.Baby)
            {
                return settingService.BabySetting.Cpr;
            }

            return CprType.To30_2;
        }

        /// <summary>
        /// Reads the ratio each family stores in its own settings block; unlike the method above,
        /// an unrecognised family throws ArgumentException instead of defaulting to 30:2.
        /// </summary>
        public static CprType CprTypeFromSettingsByDeviceType(this ManikinFamilyType familyType, ISettingService settingService)
        {
            if (familyType == ManikinFamilyType.Anne)
            {
                return settingService.AdultSetting.Cpr;
            }

            if (familyType == ManikinFamilyType.Junior)
            {
                return settingService.ChildSetting.Cpr;
            }

            if (familyType == ManikinFamilyType.Baby)
            {
                return settingService.BabySetting.Cpr;
            }

            throw new ArgumentException($"Unknown device type '{familyType}'");
        }
    }
}
