/*
 * Reads the head tilt state from parameter offset 0 as a HeadTiltState and appends it to the base
 * text in ToString.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVentHeadTiltEv : ReplyMessage
    {
        #region Overrides of Object
        public override string ToString()
        {
            return $"{base.ToString()} | {HeadTiltState}";
        }
        #endregion

        // State of head tilt
        public HeadTiltState HeadTiltState => Parameters.ToEnum<HeadTiltState>(0);
    }
}
