/*
 * Three checkpoint states with fixed values 0 to 2, so an uninitialized value is Inactive.
 */
namespace SkillReporter.Forms.Infrastructure.Models
{
    public enum CheckPointState
    {
        Inactive = 0,
        Active = 1,
        Passed = 2
    }
}
