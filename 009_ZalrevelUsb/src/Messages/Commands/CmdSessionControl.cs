/*
 * Builds the CMD_SESSION_CONTROL command, which reads session control or sends a SessionCommand
 * with two flags. The parameterless constructor leaves every property at its default value, and
 * the three-argument constructor sets Modify. Parameters and ToString branch on CommandType, and
 * the Modify payload has a fixed field order.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdSessionControl : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_SESSION_CONTROL;

        /// <summary>
        /// Sets nothing, so the payload form depends on whether the enum's default CommandType
        /// equals Read.
        /// </summary>
        public CmdSessionControl()
        {
        }

        public CmdSessionControl(SessionCommand sessionCommand,
                                 bool isSessionStop,
                                 bool disableAutoResume)
        {
            SessionCommand = sessionCommand;
            IsSessionStop = isSessionStop;
            DisableAutoResume = disableAutoResume;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Any non-Read value writes CommandType, SessionCommand, IsSessionStop and then
        /// DisableAutoResume, and the receiver reads them in that order.
        /// </summary>
        public override byte[] Parameters => CommandType == CommandTypeReadOrModify.Read
            ? new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray()
            : new ByteArrayBuilder()
                .Append(CommandType)
                .Append(SessionCommand)
                .Append(IsSessionStop)
                .Append(DisableAutoResume)
                .ToByteArray();

        public SessionCommand SessionCommand { get; }

        public bool IsSessionStop { get; }

        public bool DisableAutoResume { get; }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read:
                    return $"{base.ToString()} | {CommandType}";

                case CommandTypeReadOrModify.Modify:
                    // The Modify log text shows the two flags after CommandType and does not
                    // include SessionCommand.
                    return $"{base.ToString()} | {CommandType} | IsSessionStop={IsSessionStop} | DisableAutoResume={DisableAutoResume}";

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
