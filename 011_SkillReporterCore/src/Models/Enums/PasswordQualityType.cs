/*
 * Password strength ratings; Default at 0 comes before Poor through Great.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum PasswordQualityType
    {
        Default,
        Poor,
        Ok,
        Good,
        Great
    }
}
