/*
 * Describes the parameterless command that reads the BLS default settings. It has no Parameters
 * override, and its filter lists every state used in these commands except UNKNOWN.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdBlsDefaultSettingsRead : CommandMessage
    {
        public CmdBlsDefaultSettingsRead() {}

        public override MessageId MessageId => MessageId.CMD_BLS_DEFAULT_SETTINGS_READ;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.INIT,DeviceState.IDLE,DeviceState.OPER,DeviceState.CONFIG,DeviceState.ERROR,DeviceState.SHUTDOWN, DeviceState.STANDALONE};
    }
}
