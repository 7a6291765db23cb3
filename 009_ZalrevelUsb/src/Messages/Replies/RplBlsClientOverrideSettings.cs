/*
 * Reads the first four parameter bytes as an unsigned 32-bit value and casts it to the settings
 * flags enum, so the flag set can span 32 bits.
 */
using System.Linq;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplBlsClientOverrideSettings : ReplyMessage
    {
        public BlsDefaultSettings ClientSettingsFlag => (BlsDefaultSettings)Parameters.Take(4).ToArray().ToUInt32(0);

        public override string ToString()
        {
            return $"{base.ToString()} | {ClientSettingsFlag}";
        }
    }
}
