/*
 * Sort direction; Ascending is 0 and therefore the default value.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum OrderBy
    {
        Ascending,
        Descending
    }
}
