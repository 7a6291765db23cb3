/*
 * Reports a dialog's outcome as one ResultAlertType value, fixed at construction.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class DialogResult : IResult
    {
        public ResultAlertType Result { get; }

        public DialogResult(ResultAlertType result)
        {
            Result = result;
        }
    }
}
