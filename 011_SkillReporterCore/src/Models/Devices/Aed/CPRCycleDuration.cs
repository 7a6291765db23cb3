/*
 * Two CPR cycle duration variants: International is 0 and Norwegian is 1.
 */
namespace SkillReporter.Core.Models.Devices.Aed
{
    public enum CPRCycleDuration
    {
        International,
        Norwegian
    }
}
