/*
 * Holds an event's payload, with one optional section for each kind of information. Each section
 * is written under its own snake_case key, and only when it is set. Event creates an empty Data,
 * so an event with nothing assigned serializes with "data": {}. Callers fill only the sections
 * that fit the event; nothing here checks which sections belong to which event type.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class Data
    {
        [JsonProperty("context", NullValueHandling = NullValueHandling.Ignore)]
        public Context Context { get; set; }

        /// <summary>
        /// Stays null unless assigned; assigning new ClientDeviceInfo() captures the current
        /// device, because that constructor queries it.
        /// </summary>
        [JsonProperty("client_device_info", NullValueHandling = NullValueHandling.Ignore)]
        public ClientDeviceInfo ClientDeviceInfo { get; set; }

        /// <summary>
        /// In the same way, new Locale() reads the current locale settings when it is constructed.
        /// </summary>
        [JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
        public Locale Locale { get; set; }

        [JsonProperty("manikin_info",NullValueHandling = NullValueHandling.Ignore)] 
        public ManikinInfo ManikinInfo { get; set; }

        [JsonProperty("manikin_lifetime_data", NullValueHandling = NullValueHandling.Ignore)]
        public ManikinLifeTimeData ManikinLifeTimeData { get; set; }

        /// <summary>
        /// The JSON key manikin_calibration differs from the type name ManikinCalibrationData, so
        /// match on the key when reading payloads.
        /// </summary>
        [JsonProperty("manikin_calibration", NullValueHandling = NullValueHandling.Ignore)]
        public ManikinCalibrationData ManikinCalibrationData { get; set; }

        [JsonProperty("dfu_info", NullValueHandling = NullValueHandling.Ignore)]
        public DfuInfo DfuInfo { get; set; }

        [JsonProperty("user_interaction_data", NullValueHandling = NullValueHandling.Ignore)]
        public UserInteractionData UserInteractionData { get; set; }

        [JsonProperty("logging_data", NullValueHandling = NullValueHandling.Ignore)]
        public LoggingData LoggingData { get; set; }

        [JsonProperty("error_info", NullValueHandling = NullValueHandling.Ignore)]
        public ErrorInfo ErrorInfo { get; set; }

        [JsonProperty("training_session_info", NullValueHandling = NullValueHandling.Ignore)]
        public TrainingSessionInfo TrainingSessionInfo { get; set; }

        [JsonProperty("training_session_configuration", NullValueHandling = NullValueHandling.Ignore)]
        public TrainingSessionConfiguration TrainingSessionConfiguration { get; set; }

        [JsonProperty("training_session_settings", NullValueHandling = NullValueHandling.Ignore)]
        public TrainingSessionSettings TrainingSessionSettings { get; set; }

        [JsonProperty("training_session_guidelines", NullValueHandling = NullValueHandling.Ignore)]
        public TrainingSessionGuidelines TrainingSessionGuidelines { get; set; }

        [JsonProperty("training_session_score_data", NullValueHandling = NullValueHandling.Ignore)]
        public TrainingSessionScoreData TrainingSessionScoreData { get; set; }
        
        [JsonProperty("cpr_device_info", NullValueHandling = NullValueHandling.Ignore)]
        public CprDeviceInfo CprDeviceInfo { get; set; }

        /// <summary>
        /// Serialized as shocklink_device_info, although the property is named ShockLinkInfo.
        /// </summary>
        [JsonProperty("shocklink_device_info", NullValueHandling = NullValueHandling.Ignore)]
        public ShockLinkInfo ShockLinkInfo { get; set; }

        /// <summary>
        /// Unlike most sections, CprSession writes all of its own fields, nulls included, once it
        /// is assigned.
        /// </summary>
        [JsonProperty("cpr_session", NullValueHandling = NullValueHandling.Ignore)]
        public CprSession CprSession { get; set; }
        
        [JsonProperty("manikin_connection", NullValueHandling = NullValueHandling.Ignore)]
        public ManikinConnection ManikinConnection { get; set; }
        
        [JsonProperty("manikin_disconnection", NullValueHandling = NullValueHandling.Ignore)]
        public ManikinDisconnection ManikinDisconnection { get; set; }

        /// <summary>
        /// Qualified with DataModel.Lsu because LsuStatistics is declared in that nested namespace.
        /// </summary>
        [JsonProperty("lsu_statistics", NullValueHandling = NullValueHandling.Ignore)]
        public DataModel.Lsu.LsuStatistics LsuStatistics { get; set; }
    }
}
