/*
 * Copies the duration and start time of an InactivityModel into a separate ICompressionInactivity
 * record; a null model throws NullReferenceException.
 */
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;

namespace SkillReporter.Core.Models.Training
{
    public class CompressionInactivityEventModel : ICompressionInactivity
    {
        public CompressionInactivityEventModel(InactivityModel model)
        {
            InactivityDuration = model.InactivityDuration;
            StartTime = model.StartTime;
        }

        public long InactivityDuration { get; set; }
        public long StartTime { get; set; }
    }
}
