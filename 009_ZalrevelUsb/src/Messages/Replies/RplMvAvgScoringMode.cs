/*
 * Maps byte 0 onto MovingAverageMode and shows it after the base text; no other byte of the reply
 * is read.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplMvAvgScoringMode:ReplyMessage {
        public MovingAverageMode MovingAverageMode => Parameters.ToEnum<MovingAverageMode>(0);
        
        public override string ToString() {
            return $"{base.ToString()} | {MovingAverageMode}";
        }
    }
}
