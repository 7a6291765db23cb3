/*
 * Reads a guideline-list reply: byte 0 as a count and the remaining bytes as NUL-separated ASCII
 * IDs.
 */
using System;
using Zalrevel.Helpers;
using System.Linq;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplGuidelineList : ReplyMessage {
        public byte NumberOfGuidelineString => Parameters.ToByte(0);

        /// <summary>
        /// The count byte is not consulted; blank pieces are dropped, so "A\0B\0\0" yields the two
        /// IDs A and B.
        /// </summary>
        public string[] GuildeLineIDs =>
            Parameters
                .Skip(1)
                .ToArray()
                .ToAsciiString()
                .Split('\0')
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .ToArray();

        public override string ToString() {
            return base.ToString() + " | " + string.Join(", ", GuildeLineIDs);
        }
    }
}
