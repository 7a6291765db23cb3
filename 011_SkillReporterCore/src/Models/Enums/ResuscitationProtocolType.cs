/*
 * Protocols passed when navigating to training or when initializing arrange items.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum ResuscitationProtocolType
    {
        HPCPR,
        CPR,
        Compressions,
        Ventilations,
        Choking
    }
}
