/*
 * JSON model for a ShockLink unit: its name, its serial number, the firmware version string under
 * firmware_version, and a flag for whether newer firmware is available.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ShockLinkInfo
    {
        [JsonProperty("shocklink_name")]
        public string ShockLinkName { get; set; }

        [JsonProperty("shocklink_serial_number")]
        public string ShockLinkSerialNumber { get; set; }

        [JsonProperty("firmware_version")]
        public string BleFirmwareVersion { get; set; }

        [JsonProperty("new_firmware_available")]
        public bool IsNewFirmwareAvailable { get; set; }
    }
}
