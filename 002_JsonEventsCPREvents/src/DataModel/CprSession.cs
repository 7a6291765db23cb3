/*
 * Summary of one CPR session, placed in Data under cpr_session. Every property is written, unset
 * ones included, because none of them ignores nulls.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class CprSession
    {
        [JsonProperty("cpr_session_id")]
        public string CprSessionID { get; set; }

        [JsonProperty("session_date_time_ms")]
        public long SessionDateTimeMs { get; set; }

        [JsonProperty("duration_ms")]
        public long DurationMs { get; set; }

        [JsonProperty("surface_type")]
        public string SurfaceType { get; set; }

        /// <summary>
        /// A bool, so it serializes as false when never set.
        /// </summary>
        [JsonProperty("rosc")]
        public bool Rosc { get; set; }

        [JsonProperty("session_type")]
        public string SessionType { get; set; }

        [JsonProperty("file_version")]
        public string FileVersion { get; set; }
    }
}
