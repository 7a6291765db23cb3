/*
 * Maps byte 0 onto TrainingMode and appends that mode's name to the base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplTrainingMode : ReplyMessage {
        public TrainingMode TrainingMode => Parameters.ToEnum<TrainingMode>(0);

        public override string ToString() {
            return $"{base.ToString()} | {TrainingMode}";
        }
    }
}
