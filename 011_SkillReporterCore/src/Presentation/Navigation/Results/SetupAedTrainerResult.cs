/*
 * Reports the outcome of AED trainer setup as one ResultAlertType, the same shape as DialogResult.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class SetupAedTrainerResult : IResult
    {
        public ResultAlertType Result { get; }

        public SetupAedTrainerResult(ResultAlertType result)
        {
            Result = result;
        }
    }
}
