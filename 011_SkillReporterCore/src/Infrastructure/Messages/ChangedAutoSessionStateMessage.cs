/*
 * Messenger message that carries an auto-training item state from a sender to subscribers; the
 * constructor sets State, but it stays writable.
 */
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class ChangedAutoSessionStateMessage : MvxMessage {
        public AutoTrainingItemState State { get; set; }

        public ChangedAutoSessionStateMessage(object sender, AutoTrainingItemState state) : base(sender)
        {
            State = state;
        }
    }
}
