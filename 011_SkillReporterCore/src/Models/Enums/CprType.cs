/*
 * CPR ratio options, from To30_2 at 0 through To10_1 at 3.
 */
namespace SkillReporter.Core.Models.Enums 
{
    public enum CprType
    {
        To30_2,
        To15_2,
        To15_1,
        To10_1
    }
}
