/*
 * Builds the CMD_SOFT_SURFACE_CTRL command, which sends a single on/off flag in the IDLE, OPER or
 * STANDALONE states.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdSoftSurfaceCtrl : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_SOFT_SURFACE_CTRL;

        public CmdSoftSurfaceCtrl(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// No CommandType precedes the flag, so this command always sets the value and cannot read
        /// it.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(IsEnabled)
            .ToByteArray();

        public bool IsEnabled { get; }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public override string ToString() => $"{base.ToString()} | {IsEnabled}";
    }
}
