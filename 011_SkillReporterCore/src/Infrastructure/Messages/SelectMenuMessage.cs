/*
 * Messenger message that carries a MenuType chosen by the sender; the value is read-only after
 * construction.
 */
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class SelectMenuMessage : MvxMessage {
        public MenuType MenuType { get; }

        public SelectMenuMessage(object sender, MenuType menuType) : base(sender) {
            MenuType = menuType;
        }
    }
}
