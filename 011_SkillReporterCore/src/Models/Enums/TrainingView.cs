/*
 * Training view layouts: Column at 0 or Grid at 1.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum TrainingView
    {
        Column,
        Grid
    }
}
