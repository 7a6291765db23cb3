/*
 * Pairs a device with an Action callback for a manikin info dialog. Both properties have public
 * setters, so a receiver can replace them after construction.
 */
using System;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class ManikinInfoDialogParameter : IParameter
    {
        public Action Callback { get; set; }

        public ZalrevelDevice Device { get; set; }

        public ManikinInfoDialogParameter(ZalrevelDevice device, Action callback)
        {
            Callback = callback;
            Device = device;
        }
    }
}
