namespace SkillReporter.Core.Presentation.Navigation.Results
{
    /// <summary>
    /// Marks a class as the result a screen returns to its caller.
    /// </summary>
    public interface IResult
    {
    }
}
