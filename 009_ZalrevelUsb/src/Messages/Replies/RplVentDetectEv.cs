using System;
using System.Collections.Generic;
using System.Text;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// Decodes a ventilation detection event from the reply parameters; getters with the OrDefault
    /// helpers let a short payload still decode instead of failing on the missing trailing fields.
    /// </summary>
    public sealed class RplVentDetectEv: ReplyMessage
    {
        // size 2 Bytes  -> unsigned in 2 bytes :  increments 20ms -> range=[20, 1280ms] ​ 
        public UInt16 EventDelayTime   => Parameters.ToUInt16OrDefault( 0);

        //size 1 bytes : bits 0:5  unused     bit 6: pressure based        bit 7: flow based
        private bool IsBitSet(byte b, int pos)
        {
            // Tests a single bit, where pos 0 is the least significant bit.
            return ((b & (1 << pos)) != 0);
        }
        /// <summary>
        /// Reads bit 0 of the byte at offset 2, which sits between the two-byte EventDelayTime at
        /// offset 0 and Start2PeakTime at offset 3.
        /// </summary>
        public bool VentilationDetectedDuringCompressions => IsBitSet(Parameters.ToByte(2), 0);

        // size 2 Bytes  -> unsigned in 2 bytes :  increments 20ms -> range=[20, 1280ms] ​ 
        public UInt16 Start2PeakTime => Parameters.ToUInt16OrDefault( 3);

        // size 2 Bytes  -> unsigned in 2 bytes :  increments 20ms -> range=[20, 1280ms] ​ 
        public UInt16 Peak2EndTime => Parameters.ToUInt16OrDefault( 5);

        // size 2 Bytes  -> unsigned in 2 bytes :  increments 20ms -> range=[20, 1280ms] ​ 
        public UInt16 PrevPeak2PeakTime => Parameters.ToUInt16OrDefault( 7);

        // size 2 Bytes  -> unsigned in 2 bytes :  increments  = 1ml -> range=[0, 16383]
        public UInt16 PeakVolume => Parameters.ToUInt16OrDefault( 9); 

        // size 1 Byte   -> unsigned in 1 byte :  increments  = 5 %    -> range =[0, 100]​
        public byte AirwayHumidity => Parameters.ToByteOrDefault(11); 

        // size 1 Byte   -> unsigned in 1 byte :  increments  = 5 %    -> range =[0, 100]​
        public byte AmbientHumidity => Parameters.ToByteOrDefault(12); 

        // size 1 Byte   -> signed in 1 byte :  increments  = 1 °C    -> range =[-5, 50]​
        public sbyte AirwayTemperature => Parameters.ToSByteOrDefault(13); 

        // size 1 Byte   -> signed in 1 byte :  increments  = 1 °C    -> range =[-5, 50]​
        public sbyte AmbientTemperature => Parameters.ToSByteOrDefault(14); 

        /// <summary>
        /// Offset 15 is the last field, so a full payload is 16 bytes long.
        /// </summary>
        public bool IsMouthToMouth      => Parameters.ToBooleanOrDefault(15);

        public override string ToString()
        {
            // Only some fields are listed, and PrevPeak2PeakTime appears twice, once with a unit
            // and once without.
            var parameters = new List<string> //only interesting parameters
                             {
                                 $"{nameof(EventDelayTime)}={EventDelayTime}",
                                 $"{nameof(VentilationDetectedDuringCompressions)}={VentilationDetectedDuringCompressions}",
                                 $"{nameof(Start2PeakTime)}={Start2PeakTime}mm",
                                 $"{nameof(Peak2EndTime)}={Peak2EndTime}mm",
                                 $"{nameof(PrevPeak2PeakTime)}={PrevPeak2PeakTime}ms",
                                 $"{nameof(PrevPeak2PeakTime)}={PrevPeak2PeakTime}",
                                 $"{nameof(PeakVolume)}={PeakVolume}",
                                 $"{nameof(AirwayHumidity)}={AirwayHumidity}",
                                 $"{nameof(AmbientHumidity)}={AmbientHumidity}",
                                 $"{nameof(AirwayTemperature)}={AirwayTemperature}",
                                 $"{nameof(AmbientTemperature)}={AmbientTemperature}",
                                 $"{nameof(IsMouthToMouth)}={IsMouthToMouth}",
                             };
            var sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            foreach (var t in parameters)
            {
                // Each field goes on its own line, prefixed with the base text, so every line can
                // be matched to this message in the log.
                sb.AppendLine(base.ToString() + "." + t);
            }
            // Anything outside 11 to 16 bytes gets a warning and a raw dump, since a length out of
            // that range means the offsets may not line up.
            if (Parameters.Length < 11 || Parameters.Length > 16){
                sb.AppendLine($"!! Parameters.Length = {Parameters.Length} (Expected [11;16])  )");
                sb.AppendLine(Parameters.ToDebugString());
            }
            return $"{sb}";
        }
    }
}
