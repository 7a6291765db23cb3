/*
 * Manikin categories: Adult at 0, then Child and Baby.
 */
namespace SkillReporter.Core.Models.Devices.Manikins
{
    public enum ManikinType
    {
        Adult,
        Child,
        Baby
    }
}
