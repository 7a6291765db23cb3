/*
 * Messenger message that carries a ZalrevelDevice reference, fixed at construction and exposed
 * read-only to subscribers.
 */
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class RenamedDeviceMessage : MvxMessage {
        public ZalrevelDevice Device { get; }

        public RenamedDeviceMessage(object sender, ZalrevelDevice device) : base(sender) {
            Device = device;
        }
    }
}
