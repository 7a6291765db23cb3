/*
 * Holds a single message string, set once through the constructor, as an IParameter.
 */
namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class ToastParameter : IParameter
    {
        public string Message { get; }

        public ToastParameter(string message)
        {
            Message = message;
        }
    }
}
