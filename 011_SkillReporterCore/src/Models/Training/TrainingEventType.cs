/*
 * Training event kinds, with Unknown at 0 and inactivity and pause events alongside compressions,
 * ventilations and shocks.
 */
namespace SkillReporter.Core.Models.Training
{
    public enum TrainingEventType
    {
        Unknown,
        CompressionInactivity,
        Compression,
        Ventilation,
        ShockDelivered,
        VentilationnInactivity,
        SessionPause
    }
}
