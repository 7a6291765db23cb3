/*
 * License outcomes: Unknown at 0, Granted, Invalid or Taken.
 */
namespace SkillReporter.Core.Models.REST
{
    public enum LicenseState
    {
        Unknown, 
        Granted,
        Invalid,
        Taken
    }
}
