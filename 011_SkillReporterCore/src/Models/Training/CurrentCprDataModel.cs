/*
 * Gathers the six latest compression and ventilation statistics blocks from the Bluetooth session
 * service into one object. Each property is null until it is assigned.
 */
using Zalrevel.Ble.ServiceDefinitions.Session;

namespace SkillReporter.Core.Models.Training
{
    public class CurrentCprDataModel
    {
        public CompressionDepthStatistics CompressionDepthStatistics { get; set; }
        public GeneralCompressionStatistics GeneralCompressionStatistics { get; set; }
        public CompressionRateStatistics CompressionRateStatistics { get; set; }
        public GeneralVentilationStatistics GeneralVentilationStatistics { get; set; }
        public VentilationVolumeStatistics VentilationVolumeStatistics { get; set; }
        public VentilationRateStatistics VentilationRateStatistics { get; set; }
    }
}
