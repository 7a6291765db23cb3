/*
 * Holds the chosen AED language. NavigateLanguageConfigAsync reads Language from it, or returns
 * null when no result arrives.
 */
using SkillReporter.Core.Models.Devices.Aed;

namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class LanguageConfigResult : IResult
    {
        public AedLanguagesType Language { get; }

        public LanguageConfigResult(AedLanguagesType language)
        {
            Language = language;
        }
    }
}
