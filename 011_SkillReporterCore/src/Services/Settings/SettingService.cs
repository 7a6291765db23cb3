using Newtonsoft.Json;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Settings;
using System;
using Xamarin.Essentials;

namespace SkillReporter.Core.Services.Settings
{
    /// <summary>
    /// Login and user-type flags live in device preferences and outlast restarts; the training
    /// settings are held only in the UserSetting object in memory.
    /// </summary>
    public class SettingService : ISettingService
    {
        public UserSettingModel UserSetting { get; private set; }

        public bool IsUserLogIn
        {
            // Preference keys are the property names, so renaming a property loses the stored
            // value.
            get => Preferences.Get(nameof(IsUserLogIn), false);
            set => Preferences.Set(nameof(IsUserLogIn), value);
        }
        
        public bool? IsFreeUser
        {
            // Stored as JSON so three states persist: absent or null gives null (unknown),
            // otherwise true or false.
            get => JsonConvert.DeserializeObject<bool?>(Preferences.Get(nameof(IsFreeUser), string.Empty));
            // Setting null writes null, which reads back as null.
            set => Preferences.Set(nameof(IsFreeUser), value.HasValue ? JsonConvert.SerializeObject(value) : null);
        } 

        public bool IsLearnerUser
        {
            get => Preferences.Get(nameof(IsLearnerUser), false);
            set
            {
                Preferences.Set(nameof(IsLearnerUser), value);
                if (!value) return;
                // Becoming a learner resets the training settings to defaults with no user id;
                // setting false keeps the current ones.
                UserSetting = UserSettingModel.DefaultSetting(null);
            }
        }

        /// <summary>
        /// Needs a login, not learner, and IsFreeUser known to be false; null (unknown) is never
        /// pro.
        /// </summary>
        public bool IsProUser => !this.IsLearnerUser && this.IsUserLogIn && this.IsFreeUser == false;

        public string AppAnalyticSerialNumber
        {
            get => Preferences.Get(nameof(AppAnalyticSerialNumber), string.Empty);
            set => Preferences.Set(nameof(AppAnalyticSerialNumber), value);
        }

        public string RememberedUserEmail
        {
            get => Preferences.Get(nameof(RememberedUserEmail), string.Empty);
            set => Preferences.Set(nameof(RememberedUserEmail), value);
        }

        public DateTime ApiCheckedUserDate
        {
            // DateTime.MinValue means the date was never stored.
            get => Preferences.Get(nameof(ApiCheckedUserDate), DateTime.MinValue);
            set => Preferences.Set(nameof(ApiCheckedUserDate), value);
        }

        public DateTime LastAppOpenedDate
        {
            get => Preferences.Get(nameof(LastAppOpenedDate), DateTime.MinValue);
            set => Preferences.Set(nameof(LastAppOpenedDate), value);
        }

        public bool HasWhatsNewShown
        {
            get => Preferences.Get(nameof(HasWhatsNewShown), false);
            set => Preferences.Set(nameof(HasWhatsNewShown), value);
        }
        
        public string LifeTimeDataLoggerManikins
        {
            get => Preferences.Get(nameof(LifeTimeDataLoggerManikins), string.Empty);
            set => Preferences.Set(nameof(LifeTimeDataLoggerManikins), value);
        }

        /// <summary>
        /// These properties write straight into UserSetting, so SetUserSetting or a learner switch
        /// replaces any values changed here.
        /// </summary>
        public DepthUnits DepthUnits
        {
            get => this.UserSetting.DepthUnits;
            set => this.UserSetting.DepthUnits = value;
        }

        public GuidelineType Guideline
        {
            get => this.UserSetting.Guideline;
            set => this.UserSetting.Guideline = value;
        }

        public ChestCompressionTargetType ChestCompressionTarget
        {
            get => this.UserSetting.ChestCompressionTarget;
            set => this.UserSetting.ChestCompressionTarget = value;
        }

        public bool HasHandPositionFeedbackTurnOn
        {
            get => this.UserSetting.HasHandPositionFeedbackTurnOn;
            set => this.UserSetting.HasHandPositionFeedbackTurnOn = value;
        }

        public ManikinSettingData AdultSetting
        {
            get => this.UserSetting.AdultSetting;
            set => this.UserSetting.AdultSetting = value;
        }

        public ManikinSettingData ChildSetting
        {
            get => this.UserSetting.ChildSetting;
            set => this.UserSetting.ChildSetting = value;
        }

        public ManikinSettingData BabySetting
        {
            get => this.UserSetting.BabySetting;
            set => this.UserSetting.BabySetting = value;
        }

        public ResuscitationProtocolType SessionProtocolType
        {
            get => this.UserSetting.SessionProtocolType;
            set => this.UserSetting.SessionProtocolType = value;
        }

        public bool HasPreVentilationTurnedOn
        {
            get => this.UserSetting.HasPreVentilationTurnedOn;
            set => this.UserSetting.HasPreVentilationTurnedOn = value;
        }

        public SessionStartType SessionStartType
        {
            get => this.UserSetting.SessionStartType;
            set => this.UserSetting.SessionStartType = value;
        }

        public SettingService()
        {
            // set default user setting first, otherwise, it can NULL when we get settings
            this.UserSetting = UserSettingModel.DefaultSetting(null);
        }

        /// <summary>
        /// propertyName must name a ManikinSettingData property and T must match its type, or the
        /// cast throws; an unknown name or family returns default(T).
        /// </summary>
        public T GetSettingsDataByDeviceType<T>(ManikinDevice manikin, string propertyName)
        {
            var settingType = typeof(ManikinSettingData);
            var getter = settingType.GetProperty(propertyName);
            if (getter == null) return default;

            // Anne uses the adult settings, Junior the child ones and Baby the baby ones.
            if (manikin.FamilyType == ManikinFamilyType.Anne)
                return (T)getter.GetValue(this.AdultSetting);

            if (manikin.FamilyType == ManikinFamilyType.Junior)
                return (T)getter.GetValue(this.ChildSetting);

            if (manikin.FamilyType == ManikinFamilyType.Baby)
                return (T)getter.GetValue(this.BabySetting);

            return default;
        }

        /// <summary>
        /// A null setting becomes defaults for userId, so UserSetting is never null after this
        /// call.
        /// </summary>
        public void SetUserSetting(UserSettingModel userSetting, string userId = null)
        {
            // pass the userId to generate default setting in case userSetting is NULL
            this.UserSetting = userSetting ?? UserSettingModel.DefaultSetting(userId);
        }
    }
}
