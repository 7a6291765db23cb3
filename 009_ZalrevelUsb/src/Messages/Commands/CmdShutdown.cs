/*
 * Builds the CMD_SHUTDOWN command for one ShutdownType. Its payload places a fixed leading value
 * before the type, and the command is limited to the IDLE, CONFIG and UNKNOWN states.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdShutdown : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_SHUTDOWN;

        public CmdShutdown(ShutdownType shutdownType)
        {
            ShutdownType = shutdownType;
        }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.CONFIG,
            DeviceState.UNKNOWN,
        };

        /// <summary>
        /// Payload order is the literal 142 followed by ShutdownType.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .Append(142) //CRUCIAL : use this only when shutting manikin down
            .Append(ShutdownType)
            .ToByteArray();

        public ShutdownType ShutdownType { get; }

        public override string ToString() => $"{base.ToString()} | {ShutdownType}";
    }
}
