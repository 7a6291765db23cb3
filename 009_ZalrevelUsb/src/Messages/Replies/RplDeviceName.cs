using System.Linq;
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// The command type byte, then the name in ASCII ending with '\0', as CmdDeviceName writes it.
    /// </summary>
    public sealed class RplDeviceName : ReplyMessage
    {
        public string DeviceName => Parameters.Skip(1).ToArray().ToAsciiString().TrimEnd('\0');

        public override string ToString() => $"{base.ToString()} | {DeviceName}";
    }
}
