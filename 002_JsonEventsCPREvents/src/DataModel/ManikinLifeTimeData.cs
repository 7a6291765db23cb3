/*
 * JSON model of a manikin's lifetime totals. It covers compression and ventilation counts, battery
 * and power events, uptime, button presses, skillguide use, training time, foreign objects removed
 * and baby cries.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ManikinLifeTimeData
    {
        /// <summary>
        /// The compression count, the ventilation count and the uptime carry no ignore setting, so
        /// an unset value is serialized as JSON null rather than left out.
        /// </summary>
        [JsonProperty("lifetime_compression_count")]
        public int? TotalNumberOfCompressions { get; set; }

        [JsonProperty("lifetime_ventilation_count")]
        public int? TotalNumberOfVentilations { get; set; }

        [JsonProperty("lifetime_battery_change_count", NullValueHandling = NullValueHandling.Ignore)]
        public int? NumberOfBatteryChanges { get; set; }

        [JsonProperty("lifetime_critical_battery_count", NullValueHandling = NullValueHandling.Ignore)]
        public int? LifetimeCriticalBatteryCounter { get; set; }

        [JsonProperty("lifetime_power_on_count", NullValueHandling = NullValueHandling.Ignore)]
        public int? NumberOfPowerOnEvents { get; set; }

        /// <summary>
        /// This is a long, unlike the int counters around it, so a seconds total above
        /// 2,147,483,647 still fits.
        /// </summary>
        [JsonProperty("lifetime_uptime_s")]
        public long? LifeTimeRunTimeSeconds { get; set; }

        [JsonProperty("lifetime_power_button_press_count", NullValueHandling = NullValueHandling.Ignore)]
        public int? NumberOfPowerButtonPressEvents { get; set; }

        [JsonProperty("lifetime_skillguide_button_press_count", NullValueHandling = NullValueHandling.Ignore)]
        public int? SkillguideButtonPressCount { get; set; }

        [JsonProperty("lifetime_skillguide_runtime_minutes", NullValueHandling = NullValueHandling.Ignore)]
        public int? SkillguideRunTimeMinutes { get; set; }

        /// <summary>
        /// The last three properties are plain ints, so the ignore setting never drops them: each
        /// is written, as 0 when unset.
        /// </summary>
        [JsonProperty("lifetime_training_session_time_s", NullValueHandling = NullValueHandling.Ignore)]
        public int LifetimeTrainingSessionTimeSeconds { get; set; }

        [JsonProperty("foreign_objects_removed_count", NullValueHandling = NullValueHandling.Ignore)]
        public int ForeignObjectsRemovedCount { get; set; }

        [JsonProperty("baby_cries_count", NullValueHandling = NullValueHandling.Ignore)]
        public int BabyCriesCount { get; set; }
    }
}
