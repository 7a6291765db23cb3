/*
 * Builds the CMD_MV_AVG_SCORING_MODE command, which reads or changes the MovingAverageMode. The
 * parameterless constructor leaves CommandType and the mode at their default values, and the mode
 * constructor sets Modify. Parameters and ToString branch on CommandType in the same way, and only
 * the Modify form carries the mode.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdMvAvgScoringMode : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_MV_AVG_SCORING_MODE;

        /// <summary>
        /// Sets nothing, so the payload form follows whether the enum's default CommandType equals
        /// Read.
        /// </summary>
        public CmdMvAvgScoringMode()
        {
        }

        public CmdMvAvgScoringMode(MovingAverageMode movingAverageMode)
        {
            MovingAverageMode = movingAverageMode;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Read sends CommandType alone; any other value appends MovingAverageMode after it.
        /// </summary>
        public override byte[] Parameters => CommandType == CommandTypeReadOrModify.Read
            ? new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray()
            : new ByteArrayBuilder()
                .Append(CommandType)
                .Append(MovingAverageMode)
                .ToByteArray();

        public MovingAverageMode MovingAverageMode { get; }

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
                    return $"{base.ToString()} | {CommandType} | {MovingAverageMode}";

                default:
                    // Reached for a CommandType outside Read and Modify, such as an integer cast
                    // to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
