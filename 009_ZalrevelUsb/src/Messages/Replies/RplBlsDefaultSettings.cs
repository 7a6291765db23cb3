/*
 * Reads two values of the same settings flags enum from parameter offsets 0 and 1, so
 * WritableFlags uses the same bit meanings as DefaultSettings; ToString prints both after the
 * message id.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplBlsDefaultSettings : ReplyMessage
    {
        public BlsDefaultSettings DefaultSettings => Parameters.ToEnum<BlsDefaultSettings>(0);
        public BlsDefaultSettings WritableFlags => Parameters.ToEnum<BlsDefaultSettings>(1);

        public override string ToString()
        {
            return $"{base.ToString()} | {DefaultSettings} | {WritableFlags}";
        }
    }
}
