/*
 * Builds the top-level event record. The parameterless constructor stamps the current time and
 * reads application and device details from the providers of ApplicationInfoService and
 * ClientDeviceInfoService. The two-argument constructor then adds the type, schema, serial number
 * and session id. ToJson and FromJson round-trip the record with Converter.Settings, and Data
 * holds the payload sections.
 */
using Newtonsoft.Json;
using System;
using JsonEvents.Utils;
using JsonEvents.CPREvents.Enums;
using JsonEvents.CPREvents.ClientSpecificClass.Abstractions;
using JsonEvents.CPREvents.ClientSpecificClass.ApplicationInfo;
using JsonEvents.CPREvents.ClientSpecificClass.DeviceInfo;
using JsonEvents.CPREvents.DataModel;

namespace JsonEvents.CPREvents.DataModel
{
    public class Event
    {
        readonly IApplicationInfo _applicationInfo = ApplicationInfoService.Create();
        readonly IClientDeviceInformation _clientDeviceInformation = ClientDeviceInfoService.Create();
        
        /// <summary>
        /// Json.NET calls this constructor during FromJson too, so keys missing from the JSON keep
        /// the values just read from the current process.
        /// </summary>
        public Event() {

            // Milliseconds since the Unix epoch; DateTimeOffset.Now and UtcNow give the same
            // number here.
            EventTimeStampMs = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            ApplicationVersion = _applicationInfo.GetApplicationVersion();
            ApplicationName = _applicationInfo.GetApplicationName();
            ApplicationNamespace = _applicationInfo.GetApplicationNameSpace();
            DeviceId = _clientDeviceInformation.GetMobileDeviceId();
            Data = new Data();
        }

        /// <summary>
        /// Runs the parameterless constructor first, then lays the per-call values over it. A null
        /// eventCommonProperties throws NullReferenceException, but only after that work is done.
        /// </summary>
        public Event(EventCommonProperties eventCommonProperties, EventType eventType) : this()
        {
            // StringValue gives the enum member's Description, or an empty string when it has
            // none.
            EventType = eventType.StringValue();
            EventDataSchema = eventCommonProperties.EventDataSchema;
            ApplicationSerialNumber = eventCommonProperties.ApplicationSerialNumber;
            ApplicationSessionId = eventCommonProperties.ApplicationSessionId;
        }

        [JsonProperty("event_type")]
        public string EventType { get; set; }

        [JsonProperty("event_data_schema")]
        public string EventDataSchema { get; set; }

        [JsonProperty("event_timestamp_ms")]
        public long EventTimeStampMs { get; set; }

        [JsonProperty("application_session_id")]
        public string ApplicationSessionId { get; set; }

        [JsonProperty("application_serial_number")]
        public string ApplicationSerialNumber { get; set; }

        [JsonProperty("application_version")]
        public string ApplicationVersion { get; set; }

        [JsonProperty("application_name")]
        public string ApplicationName { get; set; }

        [JsonProperty("application_namespace")]
        public string ApplicationNamespace { get; set; }

        [JsonProperty("external_ip", NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalIp { get; set; }

        /// <summary>
        /// Both constructors leave this null, so it is omitted until assigned; external_ip behaves
        /// the same way.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string EventId { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }

        public static Event FromJson(string json) => JsonConvert.DeserializeObject<Event>(json, Converter.Settings);
    }

    public static class Serialize
    {
        public static string ToJson(this Event self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }
}
