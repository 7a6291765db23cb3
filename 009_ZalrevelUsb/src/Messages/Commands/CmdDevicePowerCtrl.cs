/*
 * Builds the command that sends an ExternalPowerAuthorizationState to the device. The state is
 * fixed by the only constructor and forms the whole parameter payload, with no read/modify type or
 * complemented id byte in front of it. ToString labels the state by name.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdDevicePowerCtrl : CommandMessage
    {
        public CmdDevicePowerCtrl(ExternalPowerAuthorizationState externalPowerAuthorizationState)
            => ExternalPowerAuthorizationState = externalPowerAuthorizationState;

        public override MessageId MessageId => MessageId.CMD_DEVICE_POWER_CTRL;

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE, DeviceState.CONFIG};

        public override byte[] Parameters => new Zalrevel.Helpers.ByteArrayBuilder().Append(ExternalPowerAuthorizationState).ToByteArray();

        public ExternalPowerAuthorizationState ExternalPowerAuthorizationState { get; }

        public override string ToString() => $"{base.ToString()} | ExternalPowerAuthorizationState={ExternalPowerAuthorizationState}";
    }
}
