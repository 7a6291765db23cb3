/*
 * Groups a firmware event type with version data for each module; a null list serializes as null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JsonEvents.CPREvents.DataModel
{
    public class ManikinFirmwareData
    {
        [JsonProperty("dfu_event_type")]
        public string FirmwareEventType { get; set; }

        [JsonProperty("dfu_data")]
        public List<FirmwareModuleData> FirmwareModules { get; set; }
    }
}
