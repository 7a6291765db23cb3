/*
 * Declares persisted user and app settings: sign-in state and user tier flags, remembered email,
 * analytics serial, check dates, depth units, feedback toggles, per-manikin-size settings,
 * guideline, compression target, session start and protocol. It also offers a generic lookup of
 * one setting for a given manikin and a way to replace the whole user setting.
 */
using System;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Settings;

namespace SkillReporter.Core.Services.Settings
{
	public interface ISettingService
	{
	    UserSettingModel UserSetting { get; }

	    bool IsUserLogIn { get; set; }

	    /// <summary>
	    /// Nullable, so a tier that is not yet known stays separate from free or paid.
	    /// </summary>
	    bool? IsFreeUser { get; set; }

	    bool IsLearnerUser { get; set; }

	    /// <summary>
	    /// Read-only, unlike the other tier flags, so callers cannot set it directly.
	    /// </summary>
	    bool IsProUser { get; }

	    string RememberedUserEmail { get; set; }

		string AppAnalyticSerialNumber { get; set; }

		DateTime ApiCheckedUserDate { get; set; }

		DateTime LastAppOpenedDate { get; set; }

	    DepthUnits DepthUnits { get; set; }

	    bool HasHandPositionFeedbackTurnOn { get; set; }

	    bool HasPreVentilationTurnedOn { get; set; }

        bool HasWhatsNewShown { get; set; }

		string LifeTimeDataLoggerManikins { get; set; }

        ManikinSettingData AdultSetting { get; set; }

        ManikinSettingData ChildSetting { get; set; }

        ManikinSettingData BabySetting { get; set; }

        GuidelineType Guideline { get; set; }

		ChestCompressionTargetType ChestCompressionTarget { get; set; }

		SessionStartType SessionStartType { get; set; }

		ResuscitationProtocolType SessionProtocolType { get; set; }

		/// <summary>
		/// Looks up a setting by property name as a string, so a renamed property must be matched
		/// here by the caller.
		/// </summary>
		T GetSettingsDataByDeviceType<T>(ManikinDevice manikin, string propertyName);

	    /// <summary>
	    /// userId may be omitted and then defaults to null.
	    /// </summary>
	    void SetUserSetting(UserSettingModel userSetting, string userId = null);
	}
}
