/*
 * Names the one device a rename screen acts on. The reference is fixed at construction.
 */
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class RenameDeviceParameter : IParameter
    {
        public ZalrevelDevice Device { get; }

        public RenameDeviceParameter(ZalrevelDevice device)
        {
            Device = device;
        }
    }
}
