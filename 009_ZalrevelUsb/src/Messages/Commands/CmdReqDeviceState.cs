/*
 * Builds the CMD_REQ_DEVICE_STATE request without overriding Parameters. Its filter lists every
 * DeviceState named in these commands, including INIT, SHUTDOWN and UNKNOWN.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdReqDeviceState : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_REQ_DEVICE_STATE;

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.INIT,
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.CONFIG,
            DeviceState.ERROR,
            DeviceState.SHUTDOWN,
            DeviceState.STANDALONE,
            DeviceState.UNKNOWN,
        };

        public CmdReqDeviceState()
        {
        }
    }
}
