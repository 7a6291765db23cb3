/*
 * Messenger message with no payload; only its type and sender matter.
 */
using MvvmCross.Plugin.Messenger;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class MenuOpenedMessage : MvxMessage {
        public MenuOpenedMessage(object sender) : base(sender)
        {
        }
    }
}
