/*
 * Root JSON model for LSU statistics. It gathers the battery, high vacuum and counter objects
 * together with lists of temperature, runtime, user test, device status and device information
 * entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuStatistics
    {
        /// <summary>
        /// Each section, whether an object or a list, stays null when its key is absent from the
        /// input JSON, so callers must check a section before reading it.
        /// </summary>
        [JsonProperty("Battery")]
        public LsuBatteryStatistics BatteryStatistics { get; set; }

        [JsonProperty("HighVacuum")]
        public LsuHighVacuumStatistics HighVacuumStatistics { get; set; }

        [JsonProperty("Counters")]
        public LsuCounters Counters { get; set; }

        [JsonProperty("Temperature")]
        public List<LsuTemperatureStatistics> TemperatureStatistics { get; set; }

        [JsonProperty("Runtime")]
        public List<LsuRuntimeStatistics> RuntimeStatistics { get; set; }

        [JsonProperty("UserTest")]
        public List<LsuUserTestStatistics> UserTestStatistics { get; set; }

        [JsonProperty("DeviceStatus")]
        public List<LsuDeviceStatusStatistics> DeviceStatusStatistics { get; set; }

        [JsonProperty("device_information")]
        public List<LsuDeviceInformation> DeviceInformation { get; set; }
    }
}
