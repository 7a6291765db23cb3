/*
 * Passes the chosen resuscitation protocol to the training and auto-training screens. The value is
 * fixed at construction.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class BaseTrainingParameter : IParameter
    {
        public ResuscitationProtocolType Protocol { get; }

        public BaseTrainingParameter(ResuscitationProtocolType protocol)
        {
            Protocol = protocol;
        }
    }
}
