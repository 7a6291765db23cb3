/*
 * Device menu actions: show info, rename, install an update, or disconnect.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum DeviceMenuOptions
    {
        Info,
        Rename,
        InstallUpdate,
        Disconnect
    }
}
