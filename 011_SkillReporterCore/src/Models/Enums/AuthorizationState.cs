/*
 * Authorization outcomes; Undefined is 0, the value of an unset field.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum AuthorizationState
    {
        Undefined,
        NotVerified,
        Forbidden,
        Success
    }
}
