using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    /// <summary>
    /// A detected compression, laid out like RplVentDetectEv: event delay (2 bytes), status flags
    /// (1 byte), start-to-peak, peak-to-end and previous peak-to-peak times in ms (2 bytes each),
    /// then peak depth and release depth in hundredths of a millimetre (2 bytes each).
    /// </summary>
    public sealed class RplCompDetectEv : ReplyMessage
    {
        public UInt16 EventDelayTime => Parameters.ToUInt16(0);

        public CompressionDetectedStatusFlag CompressionDetectedStatusFlag => Parameters.ToEnum<CompressionDetectedStatusFlag>(2);

        public UInt16 Start2PeakTime => Parameters.ToUInt16(3);

        public UInt16 Peak2EndTime => Parameters.ToUInt16(5);

        public UInt16 PrevPeak2PeakTime => Parameters.ToUInt16(7);

        public UInt16 PeekDepth => Parameters.ToUInt16(9);

        public UInt16 ReleaseDepth => Parameters.ToUInt16(11);

        public override string ToString()
            => $"{base.ToString()} | {CompressionDetectedStatusFlag} | {nameof(Start2PeakTime)}={Start2PeakTime}ms | {nameof(Peak2EndTime)}={Peak2EndTime}ms | {nameof(PrevPeak2PeakTime)}={PrevPeak2PeakTime}ms | {nameof(PeekDepth)}={PeekDepth} | {nameof(ReleaseDepth)}={ReleaseDepth}";
    }
}
