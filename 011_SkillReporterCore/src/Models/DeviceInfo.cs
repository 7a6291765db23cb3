/*
 * Flat model of one connected manikin, serialized with Newtonsoft.Json. It carries the manikin's
 * type, name and serial number, its firmware versions and firmware type, and its connection and
 * family types. It also holds one guideline object per measured aspect of compressions and
 * ventilations, plus a guidelines description.
 */
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using Zalrevel.Ble.ServiceDefinitions.Guideline;
using Newtonsoft.Json;

namespace SkillReporter.Core.Models
{
    public class DeviceInfo
    {
        /// <summary>
        /// The explicit JSON names fix the serialized keys of these three properties, so renaming a
        /// property or changing the naming strategy leaves the keys unchanged. All other properties
        /// use the default naming.
        /// </summary>
        [JsonProperty("ManikinType")]
        public string ManikinType { get; set; }
        [JsonProperty("ManikinName")]
        public string ManikinName { get; set; }
        [JsonProperty("SerialNumber")]
        public string SerialNumber { get; set; }
        public string FirmwareBleVersion { get; set; }
        public string FirmwareMainVersion { get; set; }
        public DeviceFirmwareType DeviceFirmwareType { get; set; }
        public ConnectionDeviceType DeviceType { get; set; }
        public ManikinFamilyType FamilyType { get; set; }

        /// <summary>
        /// Each guideline property stays null until assigned, so readers must expect a missing
        /// guideline.
        /// </summary>
        public VentilationRateGuideline VentilationRateGuideline { get; set; }
        public VentilationInflationTimeGuideline VentilationInflationTimeGuideline { get; set; }
        public VentilationVolumeGuideline VentilationVolumeGuideline { get; set; }
        public CompressionCountGuideline CompressionCountGuideline { get; set; }
        public CompressionDepthGuideline CompressionDepthGuideline { get; set; }
        public CompressionDetectionGuideline CompressionDetectionGuideline { get; set; }
        public CompressionInactivityGuideline CompressionInactivityGuideline { get; set; }
        public CompressionRateGuideline CompressionRateGuideline { get; set; }
        public CompressionReleaseGuideline CompressionReleaseGuideline { get; set; }
        public GuidelinesDescription GuidelinesDescription { get; set; }
        public VentilationCountGuideline VentilationCountGuideline { get; set; }
        public PreVentilationGuideline PreVentilationGuideline { get; set; }
    }
}
