/*
 * Declares the Wi-Fi reset command with only an ID and a list of allowed states. It has no
 * Parameters override, so its payload is whatever CommandMessage provides.
 */
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdWifiReset : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_WIFI_RESET;
        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE };
    }
}
