/*
 * Names a device for firmware installation and whether the install is an update. Both are
 * read-only after construction.
 */
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class InstallFirmwareParameter : IParameter
    {
        public ZalrevelDevice Device { get; }

        public bool IsUpdating { get; }

        public InstallFirmwareParameter(ZalrevelDevice device, bool isUpdating)
        {
            Device = device;
            IsUpdating = isUpdating;
        }
    }
}
