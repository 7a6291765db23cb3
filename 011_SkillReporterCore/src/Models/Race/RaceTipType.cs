/*
 * Race tip kinds; Undefined is 0, the value of an unset field.
 */
namespace SkillReporter.Core.Models.Race
{
    public enum RaceTipType
    {
        Undefined,
        AimForCompression,
        ReleaseCompletely,
        Ventilate,
        Depth,
        HandsInTime,
        Protocol
    }
}
