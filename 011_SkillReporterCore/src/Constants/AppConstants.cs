using System;
using System.Collections.Generic;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Legacy Little Anne and Junior firmware at or below this version needs an update.
        /// </summary>
        public static readonly Version OutdatedLittleFirmwareVersion = new Version(1, 4, 1, 127);

        /// <summary>
        /// Empty, so no Little Anne version is skipped.
        /// </summary>
        public static readonly IEnumerable<Version> IgnoredLittleAnneVersions = Array.Empty<Version>();

        /// <summary>
        /// RQI builds have no fixed end date.
        /// </summary>
        public static readonly DateTime? RqiExpirationDate = null;

        /// <summary>
        /// Cultures that measure depth in inches.
        /// </summary>
        public static readonly IEnumerable<string> InchesCultureCodes = new[] { "en-US", "en-LR", "my-MM" };

        /// <summary>
        /// Two rescuers give 15:2 for children and babies, one rescuer 30:2.
        /// </summary>
        private static CprType RescuerCpr(ChestCompressionTargetType target) => target == ChestCompressionTargetType.TwoRescuers ? CprType.To15_2 : CprType.To30_2;

        // Each preset is a new object, so editing the settings never changes the preset.
        public static class AhaGuidelineSetting
        {
            public static class Adult
            {
                /// <summary>
                /// AHA presets set both flags false; only the ranges and the ratio differ by size.
                /// </summary>
                public static ManikinSettingData Settings => new ManikinSettingData(50, 60, 500, 600, 100, 120, 8, 12, false, false, CprType.To30_2);
            }

            public static class Junior
            {
                /// <summary>
                /// Two rescuers get 15:2, one rescuer 30:2.
                /// </summary>
                public static ManikinSettingData Settings(ChestCompressionTargetType target) => new ManikinSettingData(50, 60, 300, 400, 100, 120, 8, 12, false, false, RescuerCpr(target));
            }

            public static class Baby
            {
                /// <summary>
                /// Baby ranges are smaller: 35 to 45 and 30 to 50.
                /// </summary>
                public static ManikinSettingData Settings(ChestCompressionTargetType target) => new ManikinSettingData(35, 45, 30, 50, 100, 120, 8, 12, false, false, RescuerCpr(target));
            }
        }

        public static class ErcGuidelineSetting
        {
            public static class Adult
            {
                /// <summary>
                /// ERC Adult sets the first flag only; Junior and Baby set both.
                /// </summary>
                public static ManikinSettingData Settings => new ManikinSettingData(50, 60, 500, 600, 100, 120, 8, 12, true, false, CprType.To30_2);
            }

            public static class Junior
            {
                /// <summary>
                /// The target is not used: ERC Junior is 15:2 for any rescuer count.
                /// </summary>
                public static ManikinSettingData Settings(ChestCompressionTargetType target) => new ManikinSettingData(50, 60, 300, 400, 100, 120, 8, 12, true, true, CprType.To15_2);
            }

            public static class Baby
            {
                /// <summary>
                /// Takes no target; always 15:2.
                /// </summary>
                public static ManikinSettingData Settings => new ManikinSettingData(35, 45, 30, 50, 100, 120, 8, 12, true, true, CprType.To15_2);
            }
        }

        public static class SrfacGuidelineSetting
        {
            public static class Adult
            {
                /// <summary>
                /// SRFAC's first lower bound is 40, against 50 for AHA and ERC.
                /// </summary>
                public static ManikinSettingData Settings => new ManikinSettingData(40, 60, 500, 600, 100, 120, 8, 12, true, false, CprType.To30_2);
            }

            public static class Junior
            {
                public static ManikinSettingData Settings(ChestCompressionTargetType target) => new ManikinSettingData(40, 60, 300, 400, 100, 120, 8, 12, true, false, RescuerCpr(target));
            }

            public static class Baby
            {
                public static ManikinSettingData Settings(ChestCompressionTargetType target) => new ManikinSettingData(35, 45, 30, 50, 100, 120, 8, 12, true, false, RescuerCpr(target));
            }
        }
    }
}
