using SkillReporter.Core.Constants;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models.Settings
{
    /// <summary>
    /// In-memory form of a user's settings; mapped by name to and from UserSettingDbEntity.
    /// </summary>
    public class UserSettingModel
    {
        public string UserId { get; set; }

        public GuidelineType Guideline { get; set; }

        public ChestCompressionTargetType ChestCompressionTarget { get; set; }

        public bool HasHandPositionFeedbackTurnOn { get; set; }

        public bool HasPreVentilationTurnedOn { get; set; }

        /// <summary>
        /// There is one ManikinSettingData per manikin size. DefaultSetting fills all three from
        /// the AHA presets.
        /// </summary>
        public ManikinSettingData AdultSetting { get; set; }

        public ManikinSettingData ChildSetting { get; set; }

        public ManikinSettingData BabySetting { get; set; }

        public ResuscitationProtocolType SessionProtocolType { get; set; }

        public DepthUnits DepthUnits { get; set; }

        public SessionStartType SessionStartType { get; set; }

        /// <summary>
        /// AHA presets for a single rescuer, as a new user starts with.
        /// </summary>
        public static UserSettingModel DefaultSetting(string userId)
        {
            // One target feeds both the child and the baby presets, so they describe the same
            // rescuer setup. The adult preset takes no target.
            const ChestCompressionTargetType target = ChestCompressionTargetType.SingleRescuer;

            // The user id is copied as given, and every other value is a fixed preset.
            return new UserSettingModel
            {
                UserId = userId,
                Guideline = GuidelineType.Aha,
                ChestCompressionTarget = target,
                HasHandPositionFeedbackTurnOn = true,
                HasPreVentilationTurnedOn = false,
                AdultSetting = AppConstants.AhaGuidelineSetting.Adult.Settings,
                ChildSetting = AppConstants.AhaGuidelineSetting.Junior.Settings(target),
                BabySetting = AppConstants.AhaGuidelineSetting.Baby.Settings(target),
                SessionProtocolType = ResuscitationProtocolType.CPR,
                DepthUnits = DepthUnits.Default,
                SessionStartType = SessionStartType.OnFirstCompression
            };
        }
    }
}
