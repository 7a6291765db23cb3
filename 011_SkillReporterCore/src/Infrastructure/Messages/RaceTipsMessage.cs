/*
 * Messenger message that carries one read-only flag, IsShowRaceTips, which the constructor sets
 * from its argument.
 */
using MvvmCross.Plugin.Messenger;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class RaceTipsMessage : MvxMessage {
        public bool IsShowRaceTips { get; }

        public RaceTipsMessage (object sender, bool isShowRaceTips) : base(sender) {
            IsShowRaceTips = isShowRaceTips;
        }
    }
}
