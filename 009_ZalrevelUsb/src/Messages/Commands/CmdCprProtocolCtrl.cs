/*
 * Builds the command that reads or sets the CPR protocol. Only the CprProtocol constructor selects
 * Modify; the parameterless one leaves CommandType at its enum default. Parameters and ToString
 * branch on CommandType, and outside Read the protocol is appended after the type.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdCprProtocolCtrl : CommandMessage
    {
        // ReSharper disable once UnusedMember.Global
        public CmdCprProtocolCtrl() {}

        public CmdCprProtocolCtrl(CprProtocol cprProtocol)
        {
            CprProtocol = cprProtocol;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public override MessageId MessageId => MessageId.CMD_CPR_PROTOCOL_CTRL;

        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local
        public CommandTypeReadOrModify CommandType { get; }

        public override byte[] Parameters
        {
            get
            {
                // Any value other than Read sends the protocol, so a default-constructed instance
                // carries it only if the enum default is not Read.
                if (CommandType != CommandTypeReadOrModify.Read)
                {
                    return new Zalrevel.Helpers.ByteArrayBuilder()
                        .Append(CommandType)
                        .Append(CprProtocol)
                        .ToByteArray();
                }

                return new Zalrevel.Helpers.ByteArrayBuilder()
                    .Append(CommandType)
                    .ToByteArray();
            }
        }

        public CprProtocol CprProtocol { get; }

        public override DeviceState[] ManikinStatesFilter => new[] {DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE};

        public override string ToString()
        {
            switch (CommandType)
            {
                // Shows the protocol both by name and by its integer value. Unlike the sibling
                // commands, any other type falls to the default branch instead of throwing.
                case CommandTypeReadOrModify.Modify: return $"{base.ToString()} | {CommandType} | {CprProtocol} ({(int)CprProtocol})";
                default                            : return $"{base.ToString()} | {CommandType}";
            }
        }
    }
}
