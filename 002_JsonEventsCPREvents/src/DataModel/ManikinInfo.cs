/*
 * JSON model describing a connected manikin. It covers the client host and client version, mode,
 * name, product id, UUID, type, MAC address, serial number and firmware version, plus whether the
 * 15-to-2 compressions mode is supported.
 */
using Newtonsoft.Json;

namespace JsonEvents.CPREvents.DataModel
{
    public class ManikinInfo
    {
        /// <summary>
        /// Properties marked NullValueHandling.Ignore are left out of the output when null. The
        /// unmarked string properties are written as JSON null when unset.
        /// </summary>
        [JsonProperty("client_host", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientHost { get; set; }

        [JsonProperty("client_version", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientVersion { get; set; }

        [JsonProperty("manikin_mode", NullValueHandling = NullValueHandling.Ignore)]
        public string ManikinMode { get; set; }

        [JsonProperty("manikin_name")]
        public string ManikinName { get; set; }

        [JsonProperty("manikin_product_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ManikinProductId { get; set; }

        [JsonProperty("manikin_uuid", NullValueHandling = NullValueHandling.Ignore)]
        public string ManikinUuid { get; set; }

        [JsonProperty("manikin_type")]
        public string ManikinType { get; set; }

        [JsonProperty("manikin_mac_address")]
        public string ManikinMacAddress { get; set; }

        [JsonProperty("manikin_serial_number")]
        public string ManikinSerialNumber { get; set; }

        [JsonProperty("firmware_version")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// A plain bool can never be null, so this key is always written, as false when unset.
        /// </summary>
        [JsonProperty("supports_15_to_2_compressions_mode", NullValueHandling = NullValueHandling.Ignore)]
        public bool Is15To2CompressionsModeSupported { get; set; }
    }
}
