/*
 * Builds the CMD_SCORING_HAS_HANDPOS command, which reads or sets whether scoring counts hand
 * position. The parameterless constructor leaves CommandType and the flag at their default values,
 * and the bool constructor sets Modify. Parameters and ToString branch on CommandType, and only
 * the Modify form carries the flag.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdScoringHasHandPosition : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_SCORING_HAS_HANDPOS;

        public CmdScoringHasHandPosition()
        {
        }

        public CmdScoringHasHandPosition(bool isScoringCountingHandPosition)
        {
            IsScoringCountingHandPosition = isScoringCountingHandPosition;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Read sends CommandType alone; any other value appends IsScoringCountingHandPosition
        /// after it.
        /// </summary>
        public override byte[] Parameters => CommandType == CommandTypeReadOrModify.Read
            ? new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray()
            : new ByteArrayBuilder()
                .Append(CommandType)
                .Append(IsScoringCountingHandPosition)
                .ToByteArray();

        public bool IsScoringCountingHandPosition { get; }

        /// <summary>
        /// Only IDLE and OPER are listed, so unlike its sibling read/modify commands this one omits
        /// STANDALONE.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
        };

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read:
                    return $"{base.ToString()} | {CommandType}";

                case CommandTypeReadOrModify.Modify:
                    return $"{base.ToString()} | {CommandType} | IsScoringCountingHandPosition={IsScoringCountingHandPosition}";

                default:
                    // Reached for a CommandType outside Read and Modify, such as an integer cast
                    // to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
