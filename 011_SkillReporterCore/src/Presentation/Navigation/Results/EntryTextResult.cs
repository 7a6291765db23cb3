/*
 * Returns one string value from a text-entry prompt, fixed at construction.
 */
namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class EntryTextResult : IResult
    {
        public string Value { get; }

        public EntryTextResult(string value)
        {
            Value = value;
        }
    }
}
