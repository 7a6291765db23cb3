/*
 * Messenger message that carries one read-only flag, IsEnable, which the constructor copies from
 * its argument.
 */
using MvvmCross.Plugin.Messenger;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class ToggleEnableMenuMessage : MvxMessage {
        public bool IsEnable { get; }

        public ToggleEnableMenuMessage(object sender, bool isEnable) : base (sender) {
            IsEnable = isEnable;
        }
    }
}
