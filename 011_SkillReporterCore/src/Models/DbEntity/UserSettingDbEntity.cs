/*
 * Maps a user's settings to a SQLite row. Simple values are columns, while the adult, child and
 * baby manikin settings are kept out of the table and stored as JSON text through paired string
 * properties. Each setter ignores blank text and swallows parse errors, so the matching object
 * keeps its previous value.
 */
using System;
using Newtonsoft.Json;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models.DbEntity
{
    [SQLite.Table(nameof(UserSettingDbEntity))]
    public class UserSettingDbEntity: BaseDbEntity
    {
        public string UserId { get; set; }

        /// <summary>
        /// sqlite-net stores enum columns as integers, so changing enum member values changes what
        /// stored rows mean.
        /// </summary>
        public GuidelineType Guideline { get; set; }

        public ChestCompressionTargetType ChestCompressionTarget { get; set; }

        public bool HasHandPositionFeedbackTurnOn { get; set; }
        public bool HasPreVentilationTurnedOn { get; set; }

        [SQLite.Ignore]
        public ManikinSettingData AdultSetting { get; set; }

        public string AdultSettingJson
        {
            // All three manikin settings use default Json.NET settings, so a null setting is
            // written as the text null and read back as null.
            get => JsonConvert.SerializeObject(AdultSetting);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    AdultSetting = JsonConvert.DeserializeObject<ManikinSettingData>(value);
                }
                catch (Exception)
                {
                }
            }
        }

        [SQLite.Ignore]
        public ManikinSettingData ChildSetting { get; set; }

        public string ChildSettingJson
        {
            get => JsonConvert.SerializeObject(ChildSetting);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // A parse failure leaves ChildSetting unchanged.
                    ChildSetting = JsonConvert.DeserializeObject<ManikinSettingData>(value);
                }
                catch (Exception)
                {
                }
            }
        }

        [SQLite.Ignore]
        public ManikinSettingData BabySetting { get; set; }

        public string BabySettingJson
        {
            get => JsonConvert.SerializeObject(BabySetting);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // BabySetting behaves the same way: only parsable, non-blank text replaces it.
                    BabySetting = JsonConvert.DeserializeObject<ManikinSettingData>(value);
                }
                catch (Exception)
                {
                }
            }
        }

        public ResuscitationProtocolType SessionProtocolType { get; set; }
        public DepthUnits DepthUnits { get; set; }
        public SessionStartType SessionStartType { get; set; }
    }
}
