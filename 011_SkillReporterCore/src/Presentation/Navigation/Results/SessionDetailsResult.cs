/*
 * Tells the caller of NavigateSessionDetailsAsync whether the session was removed, and gives its
 * updated title.
 */
namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class SessionDetailsResult : IResult
    {
        public bool IsRemoved { get; }

        public string UpdatedTitle { get; }

        public SessionDetailsResult(bool isRemoved, string updatedTitle)
        {
            IsRemoved = isRemoved;
            UpdatedTitle = updatedTitle;
        }

        /// <summary>
        /// The empty constructor leaves IsRemoved false and UpdatedTitle null, and neither can be
        /// set later.
        /// </summary>
        public SessionDetailsResult() { }
    }
}
