/*
 * Messenger message that carries the identifier string of a manikin, read-only once the
 * constructor sets it.
 */
using MvvmCross.Plugin.Messenger;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class ManikinCompressedMessage : MvxMessage {
        public string ManikinId { get; }

        public ManikinCompressedMessage(object sender, string manikinId) : base(sender) {
            ManikinId = manikinId;
        }
    }
}
