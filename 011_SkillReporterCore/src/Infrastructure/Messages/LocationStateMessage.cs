/*
 * Messenger message that carries whether location is available, as a read-only flag fixed by the
 * constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class LocationStateMessage : MvxMessage {
        public bool IsLocationAvailable { get; }

        public LocationStateMessage(object sender, bool isLocationAvailable) : base(sender) {
            IsLocationAvailable = isLocationAvailable;
        }
    }
}
