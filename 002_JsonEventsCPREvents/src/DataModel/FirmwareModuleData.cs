/*
 * Versions of one firmware module, listed in ManikinFirmwareData's dfu_data;
 * AvailableFirmwareVersion is written as update_firmware_version.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class FirmwareModuleData
    {
        [JsonProperty("module_name")]
        public string ModuleName { get; set; }

        [JsonProperty("current_firmware_version")]
        public string CurrentFirmwareVersion { get; set; }

        [JsonProperty("update_firmware_version")]
        public string AvailableFirmwareVersion { get; set; }
    }
}
