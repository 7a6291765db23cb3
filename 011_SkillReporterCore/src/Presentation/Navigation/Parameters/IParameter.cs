namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    /// <summary>
    /// Marks a class as a navigation parameter of a screen.
    /// </summary>
    public interface IParameter
    {
    }
}
