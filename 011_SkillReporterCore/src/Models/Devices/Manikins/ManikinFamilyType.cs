/*
 * Manikin families; Unknown is 0, the value an unset field holds.
 */
namespace SkillReporter.Core.Models.Devices.Manikins
{
    public enum ManikinFamilyType
    {
        Unknown,
        Baby,
        Junior,
        Anne
    }
}
