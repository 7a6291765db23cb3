/*
 * Builds the CMD_SET_SERNUM command, which carries a serial number as ASCII text. It is the only
 * command here limited to the CONFIG state.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdSetSerialNumber : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_SET_SERNUM;

        public CmdSetSerialNumber(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.CONFIG,
        };

        /// <summary>
        /// The payload is the text alone, with no trailing '\0', unlike CmdUserEvent.
        /// </summary>
        public override byte[] Parameters => new ByteArrayBuilder()
            .AppendInAscii(SerialNumber)
            .ToByteArray();

        public string SerialNumber { get; }

        public override string ToString() => $"{base.ToString()} | {SerialNumber}";
    }
}
