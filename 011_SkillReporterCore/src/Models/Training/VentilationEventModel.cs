using Zalrevel.Ble.ServiceDefinitions.Ventilation;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;

namespace SkillReporter.Core.Models.Training
{
    /// <summary>
    /// Event model built from a device ventilation-complete notification or filled field by field
    /// through the parameterless constructor.
    /// </summary>
    public class VentilationEventModel : BaseEventModel, IVentilationEvent
    {
        public long InflationTime { get; set; }
        public int PeakVolume { get; set; }
        public int VentilationRate { get; set; }

        /// <summary>
        /// Parameterless constructor kept for serializers and object initializers.
        /// </summary>
        public VentilationEventModel() {}

        public VentilationEventModel(VentilationCompleteEvent ventilationCompleteEvent)
        {
            StartTime = ventilationCompleteEvent.StartTime;
            InflationTime = ventilationCompleteEvent.InflationTime;
            PeakVolume = ventilationCompleteEvent.PeakVolume;
            VentilationRate = ventilationCompleteEvent.VentilationRate;
        }
    }
}
