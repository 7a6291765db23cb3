/*
 * Messenger message with no payload beyond its sender; the message type itself is the signal.
 */
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class HideMenuMessage : MvxMessage {
        public HideMenuMessage(object sender) : base(sender)
        {
        }
    }
}
