/*
 * Top-level menu sections, with Training at 0 and Developer last.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum MenuType
    {
        Training,
        Results,
        Settings,
        Devices,
        Help,
        Developer
    }
}
