/*
 * Pair of CPR device serial number and firmware version, carried under Data's cpr_device_info key.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class CprDeviceInfo
    {
        [JsonProperty("cpr_serial_number")]
        public string CprSerialNumber { get; set; }
        
        [JsonProperty("firmware_version")]
        public string FirmwareVersion { get; set; }
    }
}
