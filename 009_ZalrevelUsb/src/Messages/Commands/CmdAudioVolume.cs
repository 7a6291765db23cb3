/*
 * Builds the audio volume command, which either reads the current setting or sets a volume level
 * and a silent flag. The parameterless constructor leaves CommandType and both values at their
 * defaults, and the two-argument constructor sets Modify. Parameters and ToString branch on
 * CommandType to emit either the type alone or the type followed by level and flag.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdAudioVolume : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_AUDIO_VOLUME;

        /// <summary>
        /// Nothing is assigned here, so CommandType keeps the enum's default and AudioVolumeLevel
        /// is 0.
        /// </summary>
        public CmdAudioVolume()
        {
        }

        public CmdAudioVolume(byte audioVolumeLevel, bool isSilent)
        {
            AudioVolumeLevel = audioVolumeLevel;
            IsSilent = isSilent;
            CommandType = CommandTypeReadOrModify.Modify;
        }

        /// <summary>
        /// Gets CommandType
        /// </summary>
        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Gets the command parameters as a byte array
        /// </summary>
        public override byte[] Parameters =>
            CommandType == CommandTypeReadOrModify.Read
                ? new ByteArrayBuilder()
                    .Append(CommandType)
                    .ToByteArray()
                : new ByteArrayBuilder()
                    .Append(CommandType)
                    .Append(AudioVolumeLevel)
                    .Append(IsSilent)
                    .ToByteArray();


        /// <summary>
        /// These values follow CommandType in the payload, the level first and then the silent
        /// flag, and only when CommandType is not Read.
        /// </summary>
        public byte AudioVolumeLevel { get; }
        public bool IsSilent { get; }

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
                    // The level is shown with a percent sign, but nothing here bounds it, so any
                    // byte from 0 to 255 is accepted and printed.
                    return $"{base.ToString()} | {CommandType} | {AudioVolumeLevel}% | IsSilent={IsSilent}";
                default:
                    // Only Read and Modify are formatted; any other CommandType value throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
