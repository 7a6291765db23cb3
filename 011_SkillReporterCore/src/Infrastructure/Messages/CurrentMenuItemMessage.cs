/*
 * Messenger message that carries a MenuType from the sender to subscribers; the value is read-only
 * after construction.
 */
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class CurrentMenuItemMessage : MvxMessage {
        public MenuType MenuType { get; }

        public CurrentMenuItemMessage(object sender, MenuType menuType) : base(sender) {
            MenuType = menuType;
        }
    }
}
