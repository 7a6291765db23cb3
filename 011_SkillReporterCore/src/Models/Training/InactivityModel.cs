/*
 * One compression pause: StartTime from BaseEventModel plus InactivityDuration.
 */
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;

namespace SkillReporter.Core.Models.Training
{
    public class InactivityModel : BaseEventModel, ICompressionInactivity
    {
        public long InactivityDuration { get; set; }
    }
}
