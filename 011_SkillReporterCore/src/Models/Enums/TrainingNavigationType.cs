/*
 * Training destinations passed when navigating to devices or arranging manikins; None is 0.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum TrainingNavigationType
    {
        None, 
        CPR,
        Compressions,
        HPCPR,
        Aed,
        ChokingBaby,
        CPRGame
    }
}
