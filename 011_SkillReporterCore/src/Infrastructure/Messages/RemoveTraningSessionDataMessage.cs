/*
 * Messenger message that carries the integer SessionResultId, fixed at construction and read-only
 * afterwards.
 */
using MvvmCross.Plugin.Messenger;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class RemoveTraningSessionDataMessage : MvxMessage {
        public int SessionResultId { get; }

        public RemoveTraningSessionDataMessage(object sender, int sessionResultId) : base(sender) {
            SessionResultId = sessionResultId;
        }
    }
}
