/*
 * Wraps one TrainingNavigationType value, fixed at construction, so it can be passed wherever an
 * IParameter is expected.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class TrainingDevicesParameter : IParameter
    {
        public TrainingNavigationType TrainingNavigationType { get; }

        public TrainingDevicesParameter(TrainingNavigationType type)
        {
            TrainingNavigationType = type;
        }
    }
}
