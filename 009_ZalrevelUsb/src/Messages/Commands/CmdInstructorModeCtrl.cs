/*
 * Builds the CMD_INSTRUCTOR_MODE_CTRL command, which reads or changes the instructor mode. The
 * parameterless constructor leaves CommandType and InstructorMode at their default values, and the
 * InstructorMode constructor sets Modify. Parameters and ToString both branch on CommandType, and
 * a Modify payload carries the mode after the command type.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdInstructorModeCtrl : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_INSTRUCTOR_MODE_CTRL;

        /// <summary>
        /// Sets nothing, so whether Parameters sends the short form depends on whether the enum's
        /// default CommandType equals Read.
        /// </summary>
        public CmdInstructorModeCtrl()
        {
        }

        public CmdInstructorModeCtrl(InstructorMode instructorMode)
        {
            InstructorMode = instructorMode;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
        };

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Read sends only CommandType; any other value also appends InstructorMode, giving the
        /// type followed by the mode.
        /// </summary>
        public override byte[] Parameters => CommandType == CommandTypeReadOrModify.Read
            ? new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray()
            : new ByteArrayBuilder()
                .Append(CommandType)
                .Append(InstructorMode)
                .ToByteArray();

        public InstructorMode InstructorMode { get; }

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read:
                    return $"{base.ToString()} | {CommandType}";

                case CommandTypeReadOrModify.Modify:
                    return $"{base.ToString()} | {CommandType} | {InstructorMode}";

                default:
                    // Reached for a CommandType outside Read and Modify, such as an integer cast
                    // to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
