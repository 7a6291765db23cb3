/*
 * Sort keys: name, protocol, duration, date, score and manikin type.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum SortedBy
    {
        Name,
        Protocol,
        Duration,
        Date,
        Score,
        ManikinType
    }
}
