/*
 * JSON model for an LSU unit's serial number, firmware version and hardware version, all kept as
 * strings under snake_case keys.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel.Lsu
{
    public class LsuDeviceInformation
    {
        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        [JsonProperty("firmware_version")]
        public string FirmwareVersion { get; set; }

        [JsonProperty("hardware_version")]
        public string HardwareVersion { get; set; }
    }
}
