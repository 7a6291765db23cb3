using System;
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// Echoes the simulated CPR settings; the payload is 16 bytes, with two-byte fields at offsets
    /// 4, 6, 12 and 14.
    /// </summary>
    public sealed class RplVirtualCprConfig : ReplyMessage
    {
        // size 1 Byte   Depth = 0.1mm         ​ 
        public byte CompressionDepth => Parameters.ToByte(0);

        // size 1 Byte   Depth = 0.1mm       ​ 
        public byte CompressionRelease => Parameters.ToByte(1);

        // size 1 Bytes  Hz = 1/2 bpm        ​ 
        public byte CompressionRate => Parameters.ToByte(2);


        // size 1 Bytes  Wrong_hand_position % = Wrong_hand_position% No unit        ​ 
        public byte WrongHandPositionPrc => Parameters.ToByte(3);

        // size 2 Bytes  Ventilation_volume = 1 ml / 1     ​ 
        public ushort VentilationVolume => Parameters.ToUInt16(4);

        // size 2 Bytes  Inflation_time = 1 ms / uint16_t        ​ 
        public ushort InflationTimeInMs => Parameters.ToUInt16(6);

        // size 1 Bytes  Ventilation_rate = 1/10 Hz / uint8_t        ​ 
        public byte VentilationRate => Parameters.ToByte(8);

        // size 1 Bytes  Number_of_pre_ventilations = 1 / uint8_t        ​ 
        public byte NumberOfPreVentilation => Parameters.ToByte(9);

        // size 1 Bytes  Number_of_compressions_per_set = 1 / uint8_t      ​ 
        public byte NumberOfCompressionPerSet => Parameters.ToByte(10);

        // size 1 Bytes  Number_of_ventilations_per_set = 1 / uint8_t        ​ 
        public byte NumberOfVentilationPerSet => Parameters.ToByte(11);

        // size 2 Bytes  Compression_to_ventilation_transition_time = 1 ms / uint16_t        ​ 
        public ushort CompressionToVentilationTransitionTimeInMs => Parameters.ToUInt16(12);

        // size 2 Bytes  Ventilation_to_compression_transition_time = 1 ms / uint16_t        ​ 
        public ushort VentilationToCompressionTransitionTimeInMs => Parameters.ToUInt16(14);

        public override string ToString()
        {
            return base.ToString() + " | " +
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
                   $"VentilationToCompressionTransitionTimeInMs={VentilationToCompressionTransitionTimeInMs}";
        }
    }
}
