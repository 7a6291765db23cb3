/*
 * Reads parameter byte 0 as the volume level, which ToString prints after the message id with a
 * percent sign.
 */
using Zalrevel.Helpers;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplAudioVolume : ReplyMessage
    {
        public byte AudioVolumeLevel => Parameters.ToByte(0);

        public override string ToString()
        {
            return $"{base.ToString()} | {AudioVolumeLevel}%";
        }
    }
}
