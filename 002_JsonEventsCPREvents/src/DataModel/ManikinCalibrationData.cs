/*
 * Two optional calibration readings for the manikin_calibration section.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ManikinCalibrationData
    {
        /// <summary>
        /// Nullable, so a value never read is left out of the JSON instead of being written as 0.
        /// </summary>
        [JsonProperty("lifetime_current_raw_resting_value_2", NullValueHandling = NullValueHandling.Ignore)]
        public int? LifetimeCurrentRawRestingValue2 { get; set; }

        [JsonProperty("lifetime_current_raw_resting_value_8", NullValueHandling = NullValueHandling.Ignore)]
        public int? LifetimeCurrentRawRestingValue8 { get; set; }
    }
}
