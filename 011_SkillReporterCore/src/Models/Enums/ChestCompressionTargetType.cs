/*
 * Explicit values 70 and 80, so casting a member to int yields that number.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum ChestCompressionTargetType
    {
        SingleRescuer = 70,
        TwoRescuers = 80
    }
}
