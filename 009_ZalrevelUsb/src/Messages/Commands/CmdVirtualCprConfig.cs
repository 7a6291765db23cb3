/*
 * Builds the virtual CPR configuration command, which either reads the current settings or sends a
 * new set of twelve values. The constructor with arguments fixes CommandType to Modify, and all
 * properties are get-only, so an instance can't change after construction. Parameters is
 * recomputed from those properties on every access. Both Parameters and ToString switch on
 * CommandType to choose between the short read form and the full settings form.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdVirtualCprConfig : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_VIRTUAL_CPR_CONFIG;

        /// <summary>
        /// Leaves CommandType at the enum's default value and every setting at zero. Parameters
        /// then sends the one-field form only if that default is Read; otherwise it sends the full
        /// layout filled with zeros.
        /// </summary>
        public CmdVirtualCprConfig()
        {
        }

        public CmdVirtualCprConfig(byte compressionDepth, byte compressionRelease, byte compressionRate, byte wrongHandPositionPrc, ushort ventilationVolume, ushort inflationTimeInMs, byte ventilationRate, byte numberOfPreVentilation, byte numberOfCompressionPerSet, byte numberOfVentilationPerSet, ushort compressionToVentilationTransitionTimeInMs, ushort ventilationToCompressionTransitionTimeInMs)
        {
            CompressionDepth = compressionDepth;
            CompressionRelease = compressionRelease;
            CompressionRate = compressionRate;
            WrongHandPositionPrc = wrongHandPositionPrc;
            VentilationVolume = ventilationVolume;
            InflationTimeInMs = inflationTimeInMs;
            VentilationRate = ventilationRate;
            NumberOfPreVentilation = numberOfPreVentilation;
            NumberOfCompressionPerSet = numberOfCompressionPerSet;
            NumberOfVentilationPerSet = numberOfVentilationPerSet;
            CompressionToVentilationTransitionTimeInMs = compressionToVentilationTransitionTimeInMs;
            VentilationToCompressionTransitionTimeInMs = ventilationToCompressionTransitionTimeInMs;

            // Any instance created with settings is a Modify command; neither constructor lets a
            // caller choose Read explicitly.
            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }

        /// <summary>
        /// Any CommandType other than Read, including unexpected values, takes the full branch.
        /// Fields are appended in the same order as the constructor parameters, starting with
        /// CommandType, CompressionDepth and CompressionRelease and ending with
        /// VentilationToCompressionTransitionTimeInMs. The four volume and time values are appended
        /// as ushort and the rest as byte.
        /// </summary>
        public override byte[] Parameters => CommandType switch
        {
            CommandTypeReadOrModify.Read => new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray(),

            _ => new ByteArrayBuilder()
                .Append(CommandType)
                .Append(CompressionDepth)
                .Append(CompressionRelease)
                .Append(CompressionRate)
                .Append(WrongHandPositionPrc)
                .Append(VentilationVolume)
                .Append(InflationTimeInMs)
                .Append(VentilationRate)
                .Append(NumberOfPreVentilation)
                .Append(NumberOfCompressionPerSet)
                .Append(NumberOfVentilationPerSet)
                .Append(CompressionToVentilationTransitionTimeInMs)
                .Append(VentilationToCompressionTransitionTimeInMs)
                .ToByteArray()
        };

        /// <summary>
        /// These are set only by the full constructor. Ranges are those of byte (0 to 255) or
        /// ushort (0 to 65535), with no further checks here.
        /// </summary>
        public byte CompressionDepth { get; }
        public byte CompressionRelease { get; }
        public byte CompressionRate { get; }
        public byte WrongHandPositionPrc { get; }
        public ushort VentilationVolume { get; }
        public ushort InflationTimeInMs { get; }
        public byte VentilationRate { get; }
        public byte NumberOfPreVentilation { get; }
        public byte NumberOfCompressionPerSet { get; }
        public byte NumberOfVentilationPerSet { get; }
        public ushort CompressionToVentilationTransitionTimeInMs { get; }
        public ushort VentilationToCompressionTransitionTimeInMs { get; }

        /// <summary>
        /// Returns a new array on each access; CONFIG is not listed here, unlike in CmdWaveInfo's
        /// filter.
        /// </summary>
        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE };

        /// <summary>
        /// Only Modify prints every setting, while Read and any other value fall back to the short
        /// form. No branch throws, unlike CmdVirtualCprCtrl.ToString.
        /// </summary>
        public override string ToString() => CommandType switch
        {
            CommandTypeReadOrModify.Read => $"{base.ToString()} | {CommandType}",

            CommandTypeReadOrModify.Modify => $"{base.ToString()} | {CommandType} | " +
                                              $"CompressionDepth={CompressionDepth} | " +
                                              $"CompressionRelease={CompressionRelease} | " +
                                              $"CompressionRate={CompressionRate} | " +
                                              $"WrongHandPositionPrc={WrongHandPositionPrc} | " +
                                              $"VentilationVolume={VentilationVolume} | " +
                                              $"InflationTimeInMs={InflationTimeInMs} | " +
                                              $"VentilationRate={VentilationRate} | " +
                                              $"NumberOfPreVentilation={NumberOfPreVentilation} | " +
                                              $"NumberOfCompressionPerSet={NumberOfCompressionPerSet} | " +
                                              $"NumberOfVentilationPerSet={NumberOfVentilationPerSet} | " +
                                              $"CompressionToVentilationTransitionTimeInMs={CompressionToVentilationTransitionTimeInMs} | " +
                                              $"VentilationToCompressionTransitionTimeInMs={VentilationToCompressionTransitionTimeInMs}",

            _ => $"{base.ToString()} | {CommandType}"
        };
    }
}
