/*
 * Messenger message with no payload beyond its sender; receiving it is the whole signal.
 */
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class SelectedResultItemMessage : MvxMessage {
        public SelectedResultItemMessage(object sender) : base(sender)
        {
        }
    }
}
