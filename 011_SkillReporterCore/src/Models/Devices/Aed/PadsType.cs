/*
 * Pad state is either not overridden, or overridden as on or as off.
 */
namespace SkillReporter.Core.Models.Devices.Aed
{
    public enum PadsType
    {
        NotOverriden,
        OverridenAsPadsOn,
        OverridenAsPadsOff
    }
}
