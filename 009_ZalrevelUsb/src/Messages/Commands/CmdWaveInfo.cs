/*
 * Builds the wave info command for one WaveType. It is either a read, or a modify that sets the
 * sample period as a byte of milliseconds (0 to 255).
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdWaveInfo : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_WAVEINFO;

        /// <summary>
        /// Leaves CommandType at its enum default and SamplePeriodMs at 0.
        /// </summary>
        public CmdWaveInfo(WaveType waveType)
        {
            WaveType = waveType;
        }

        public CmdWaveInfo(WaveType waveType, byte samplePeriodMs)
        {
            WaveType = waveType;
            SamplePeriodMs = samplePeriodMs;

            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// WaveType comes first in both forms, and the read form carries no CommandType at all. A
        /// Modify builds WaveType, CommandType and SamplePeriodMs in that order, unlike the other
        /// commands here, which lead with CommandType.
        /// </summary>
        public override byte[] Parameters => CommandType switch
        {
            CommandTypeReadOrModify.Read => new ByteArrayBuilder()
                .Append(WaveType)
                .ToByteArray(),

            _ => new ByteArrayBuilder()
                .Append(WaveType)
                .Append(CommandType)
                .Append(SamplePeriodMs)
                .ToByteArray()
        };

        public WaveType WaveType { get; }
        public byte SamplePeriodMs { get; }
        /// <summary>
        /// Unlike the other commands here, this filter also lists CONFIG.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE, DeviceState.CONFIG };

        public override string ToString() => CommandType switch
        {
            CommandTypeReadOrModify.Read => $"{base.ToString()} | {CommandType} | {WaveType}",
            CommandTypeReadOrModify.Modify => $"{base.ToString()} | {CommandType} | {WaveType} | {SamplePeriodMs}ms",
            _ => base.ToString()
        };
    }
}
