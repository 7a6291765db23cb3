using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// The command type byte, then the protocol, as CmdCprProtocolCtrl writes them.
    /// </summary>
    public sealed class RplCprProtocolCtrl : ReplyMessage
    {
        public CprProtocol CprProtocol => Parameters.ToEnum<CprProtocol>(1);

        public override string ToString() => $"{base.ToString()} | {CprProtocol}";
    }
}
