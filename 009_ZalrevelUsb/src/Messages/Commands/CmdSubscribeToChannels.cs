/*
 * Builds the CMD_SUBSCRIBE_TO_CHANNELS command, which reads or sets the subscribed WaveTypeFlags.
 * The parameterless constructor leaves CommandType and the flags at their default values, and the
 * flags constructor sets Modify. Parameters and ToString branch on CommandType, and the Modify
 * form carries the flags as a ushort.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdSubscribeToChannels : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_SUBSCRIBE_TO_CHANNELS;

        public CmdSubscribeToChannels()
        {
        }

        public CmdSubscribeToChannels(WaveTypeFlags waveTypeFlags)
        {
            WaveTypeFlags = waveTypeFlags;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Read sends CommandType alone; otherwise the flags follow it, cast to ushort, so only
        /// their low 16 bits are written.
        /// </summary>
        public override byte[] Parameters => CommandType == CommandTypeReadOrModify.Read
            ? new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray()
            : new ByteArrayBuilder()
                .Append(CommandType)
                .Append((ushort) WaveTypeFlags)
                .ToByteArray();

        public WaveTypeFlags WaveTypeFlags { get; }

        /// <summary>
        /// CONFIG is listed here, unlike the other read/modify commands.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[]
        {
            DeviceState.IDLE,
            DeviceState.OPER,
            DeviceState.STANDALONE,
            DeviceState.CONFIG,
        };

        public override string ToString()
        {
            switch (CommandType)
            {
                case CommandTypeReadOrModify.Read:
                    return $"{base.ToString()} | {CommandType}";

                case CommandTypeReadOrModify.Modify:
                    return $"{base.ToString()} | {CommandType} | {WaveTypeFlags}";

                default:
                    // Reached for a CommandType outside Read and Modify, such as an integer cast
                    // to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
