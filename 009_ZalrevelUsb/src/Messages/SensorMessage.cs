/*
 * Decodes a streamed sensor frame. Its parameters hold a device state byte, a 16-bit flag set
 * naming which waves follow, and then the flagged wave samples packed back to back. FromByteArray
 * stores the content and walks the flags in a fixed wire order, advancing one shared offset and
 * storing each present wave in a nullable property; absent waves stay null. A length mismatch is
 * only logged, and ToString prints the state, the sequence number and each wave that has a value.
 */
using System.Linq;
using System.Text;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages
{
    public class SensorMessage : Message
    {
        /// <summary>
        /// A 24-bit counter taken from header bytes 1 to 3, least significant first: bytes 0x10,
        /// 0x02, 0x01 give 16 + 2 * 256 + 65536 = 66064.
        /// </summary>
        public long SequenceNumber => Header.ToByte(1) + (Header.ToByte(2) * 256 ) + (Header.ToByte(3) * 65536);
        /// <summary>
        /// An empty parameter array gives state 0 through FirstOrDefault instead of throwing.
        /// </summary>
        public DeviceState DeviceState => (DeviceState)Parameters.FirstOrDefault();
        public WaveTypeFlags WaveTypeFlags => (WaveTypeFlags) Parameters.ToUInt16(1);

        public short? AbsoluteDepthWave { get; private set; }
        public short? RelativeDepthWave { get; private set; }
        public short? VentWave { get; private set; }
        public HandPositionWave? HandPositionWave { get; private set; }
        public short? UtilWave { get; private set; }
        public short? ShearForceLeftWave { get; private set; }
        public short? ShearForceRightWave { get; private set; }
        public short? ShearForceTopWave { get; private set; }
        public ushort? AirwayObstructWave { get; private set; }

        public static SensorMessage FromByteArray(byte[] messageContent)
        {
            var sensorMessage = new SensorMessage {MessageContent = messageContent};
            // Wave data starts after one state byte and two flag bytes. Each ref-offset read
            // advances offset past the bytes it consumed, and the length check below relies on
            // that.
            var offset = 3;

            // Flags are tested in wire order, which differs from the property order: vent comes
            // before hand position and relative depth, so reordering these blocks would shift
            // every later read. Hand position takes one byte and every other wave two, so absolute
            // depth plus hand position gives an expected length of 3 + 2 + 1 = 6.
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.AbsoluteDepthWave))
            {
                sensorMessage.AbsoluteDepthWave = sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.VentWave))
            {
                sensorMessage.VentWave = sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.HandPositionWave))
            {
                sensorMessage.HandPositionWave = (HandPositionWave)sensorMessage.Parameters.ToByte(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.RelativeDepthWave))
            {
                sensorMessage.RelativeDepthWave = sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.UtilWave))
            {
                sensorMessage.UtilWave = sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.ShearForceLeftWave))
            {
                sensorMessage.ShearForceLeftWave = sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.ShearForceRightWave))
            {
                sensorMessage.ShearForceRightWave = sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.ShearForceTopWave))
            {
                sensorMessage.ShearForceTopWave= sensorMessage.Parameters.ToInt16(ref offset);
            }
            if (sensorMessage.WaveTypeFlags.HasFlag(WaveTypeFlags.AirwayObstructWave))
            {
                sensorMessage.AirwayObstructWave = sensorMessage.Parameters.ToUInt16(ref offset);
            }

            // A mismatch is only logged under DeviceIO; the partly decoded message is still
            // returned.
            if (offset != sensorMessage.Parameters.Length)
            {
                sensorMessage.Warn(
                    $"Parameter size mismatch : WaveTypeFlags={sensorMessage.WaveTypeFlags}, expected length={offset}, actual length={sensorMessage.Parameters.Length}",
                    "DeviceIO");
            }

            return sensorMessage;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append($"SEN | {DeviceState} | Message n. {SequenceNumber}");

            if (AbsoluteDepthWave.HasValue)
            {
                builder.Append($" | {nameof(AbsoluteDepthWave)}={AbsoluteDepthWave.Value}");
            }

            if (RelativeDepthWave.HasValue)
            {
                builder.Append($" | {nameof(RelativeDepthWave)}={RelativeDepthWave.Value}");
            }
            if (VentWave.HasValue)
            {
                builder.Append($" | {nameof(VentWave)}={VentWave.Value}");
            }
            if (UtilWave.HasValue)
            {
                builder.Append($" | {nameof(UtilWave)}={UtilWave.Value}");
            }
            if (ShearForceLeftWave.HasValue)
            {
                builder.Append($" | {nameof(ShearForceLeftWave)}={ShearForceLeftWave.Value}");
            }
            if (ShearForceRightWave.HasValue)
            {
                builder.Append($" | {nameof(ShearForceRightWave)}={ShearForceRightWave.Value}");
            }
            if (ShearForceTopWave.HasValue)
            {
                builder.Append($" | {nameof(ShearForceTopWave)}={ShearForceTopWave.Value}");
            }
            if (AirwayObstructWave.HasValue)
            {
                builder.Append($" | {nameof(AirwayObstructWave)}={AirwayObstructWave.Value}");
            }

            return builder.ToString();
        }
    }
}
