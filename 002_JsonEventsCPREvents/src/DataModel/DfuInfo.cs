/*
 * Result of one firmware update, kept under Data's dfu_info key.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class DfuInfo
    {
        [JsonProperty("dfu_id")]
        public string DfuId { get; set; }

        /// <summary>
        /// Written as false when unset.
        /// </summary>
        [JsonProperty("is_dfu_successful")]
        public bool IsDfuSuccessful { get; set; }

        [JsonProperty("module")]
        public string ModuleName { get; set; }

        /// <summary>
        /// CurrentFirmwareVersion is written as old_firmware_version, and AvailableFirmwareVersion
        /// as new_firmware_version.
        /// </summary>
        [JsonProperty("old_firmware_version")]
        public string CurrentFirmwareVersion { get; set; }

        [JsonProperty("new_firmware_version")]
        public string AvailableFirmwareVersion { get; set; }
    }
}
