using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects;
using System.Linq;

namespace Zalrevel.Usb.Messages.Replies {
    /// <summary>
    /// Layout: byte 0 is skipped, bytes 1 to 50 hold the details block, and the id string starts at
    /// byte 51.
    /// </summary>
    public sealed class RplGuidelines : ReplyMessage {
        public GuidelineDetails GuidelineDetails => GuidelineDetails.FromByteArray(
            Parameters
                .Skip(1)
                .Take(50) // "reserved" is hardcoded to have a length of 50 
                .ToArray()
        );

        /// <summary>
        /// Everything from byte 51 to the end is taken as the id, so any trailing bytes become part
        /// of the string.
        /// </summary>
        public string GuidelineId => Parameters
            .Skip(51) // "reserved" is hardcoded to have a length of 50 // we skip 1 byte that is the length of the string as we dont need it
            .ToArray()
            .ToAsciiString();

        public override string ToString() {
            return base.ToString() + " | " + GuidelineId;
        }
    }
}
