/*
 * Decodes a fixed 67-byte statistics reply into typed fields, each read again on every access from
 * a fixed byte offset of Parameters, and renders them as one line per field for logging. The
 * fields are packed with no padding: a 32-bit timestamp, 16-bit times, counts and
 * mean/standard-deviation pairs, single-byte rates and percentages, then per-cycle counts that sit
 * at odd offsets after a one-byte field. ToString puts the base text in front of every line and
 * appends a debug dump when the payload length differs from the layout's size.
 */
using Zalrevel.Helpers;
using System.Collections.Generic;
using System.Text;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplGlIndependentStats : ReplyMessage {
        /// <summary>
        /// Offsets are bytes from the start of Parameters and must stay in step with the sender's
        /// layout; moving one field shifts every later offset and the 67 checked in ToString.
        /// </summary>
        public uint CprCardTimestamp => Parameters.ToUInt32(0);
        public short SessionDuration => Parameters.ToInt16(4);
        public short TimeFirstShock => Parameters.ToInt16(6);
        public short TimeFirstComp => Parameters.ToInt16(8);
        public short TimeFirstVent => Parameters.ToInt16(10);
        public ushort NumCompsTotal => Parameters.ToUInt16(12);
        public ushort NumCompCycles => Parameters.ToUInt16(14);
        public ushort NumVentsTotal => Parameters.ToUInt16(16);
        public ushort NumVentCycles => Parameters.ToUInt16(18);
        public ushort SessionCompInactivityNumPeriods => Parameters.ToUInt16(20);
        public short MeanCompressionDepth => Parameters.ToInt16(22);
        public short StdDevCompressionDepth => Parameters.ToInt16(24);
        public short MeanReleaseDepth => Parameters.ToInt16(26);
        public short StdDevReleaseDepth => Parameters.ToInt16(28);
        /// <summary>
        /// Rates are single unsigned bytes, so they range from 0 to 255; the std-dev rate follows
        /// directly at 31, and 32 resumes the two-byte fields.
        /// </summary>
        public byte MeanCompressionRate => Parameters.ToByte(30);
        public byte StdDevCompressionRate => Parameters.ToByte(31);
        public short MeanVentilationVolume => Parameters.ToInt16(32);
        public short StdDevVentilationVolume => Parameters.ToInt16(34);
        public byte MeanVentilationRate => Parameters.ToByte(36);
        public byte StdDevVentilationRate => Parameters.ToByte(37);
        /// <summary>
        /// Percentages are signed bytes, so a raw byte above 127 reads as negative, e.g. 0xFF gives
        /// -1.
        /// </summary>
        public sbyte PercentOkHandPosition => Parameters.ToSByte(38);
        public sbyte PercentXiphoidHandPositionError => Parameters.ToSByte(39);
        public short MeanCompressionStrokeLength => Parameters.ToInt16(40);
        public short StdDevCompressionStrokeLength => Parameters.ToInt16(42);
        public short AvgCompressionInactivityTime => Parameters.ToInt16(44);
        public short TotalCompressionInactivityTime => Parameters.ToInt16(46);
        public short MeanVentilationInflationTime => Parameters.ToInt16(48);
        public short StdDevVentilationInflationTime => Parameters.ToInt16(50);
        /// <summary>
        /// This single byte at 52 puts every following 16-bit field on an odd offset: 53, 55, 57,
        /// 59, 61 and 63.
        /// </summary>
        public byte NumPreVents => Parameters.ToByte(52);
        public ushort AverageNumberOfVentilationsPerCycle => Parameters.ToUInt16(53);
        public ushort MinNumberOfVentilationsPerCycle => Parameters.ToUInt16(55);
        public ushort MaxNumberOfVentilationsPerCycle => Parameters.ToUInt16(57);
        public ushort AverageNumberOfCompressionsPerCycle => Parameters.ToUInt16(59);
        public ushort MinNumberOfCompressionsPerCycle => Parameters.ToUInt16(61);
        public ushort MaxNumberOfCompressionsPerCycle => Parameters.ToUInt16(63);
        /// <summary>
        /// The last two fields are single bytes at 65 and 66, so the layout ends at 66 + 1 = 67
        /// bytes, the length ToString expects.
        /// </summary>
        public byte FlowTimePerformance => Parameters.ToByte(65);
        public byte VentsPerMinute => Parameters.ToByte(66);

        /// <summary>
        /// Output is a header line with the base text, then one
        /// "&lt;base&gt;.&lt;Name&gt;=&lt;value&gt;" line per field in declaration order.
        /// </summary>
        public override string ToString() {
            // Keys come from nameof, so renaming a property changes the logged key as well.
            var localLines = new List<string> {
                $"{nameof(CprCardTimestamp)}={CprCardTimestamp}",
                $"{nameof(SessionDuration)}={SessionDuration}",
                $"{nameof(TimeFirstShock)}={TimeFirstShock}",
                $"{nameof(TimeFirstComp)}={TimeFirstComp}",
                $"{nameof(TimeFirstVent)}={TimeFirstVent}",
                $"{nameof(NumCompsTotal)}={NumCompsTotal}",
                $"{nameof(NumCompCycles)}={NumCompCycles}",
                $"{nameof(NumVentsTotal)}={NumVentsTotal}",
                $"{nameof(NumVentCycles)}={NumVentCycles}",
                $"{nameof(SessionCompInactivityNumPeriods)}={SessionCompInactivityNumPeriods}",
                $"{nameof(MeanCompressionDepth)}={MeanCompressionDepth}",
                $"{nameof(StdDevCompressionDepth)}={StdDevCompressionDepth}",
                $"{nameof(MeanReleaseDepth)}={MeanReleaseDepth}",
                $"{nameof(StdDevReleaseDepth)}={StdDevReleaseDepth}",
                $"{nameof(MeanCompressionRate)}={MeanCompressionRate}",
                $"{nameof(StdDevCompressionRate)}={StdDevCompressionRate}",
                $"{nameof(MeanVentilationVolume)}={MeanVentilationVolume}",
                $"{nameof(StdDevVentilationVolume)}={StdDevVentilationVolume}",
                $"{nameof(MeanVentilationRate)}={MeanVentilationRate}",
                $"{nameof(StdDevVentilationRate)}={StdDevVentilationRate}",
                $"{nameof(PercentOkHandPosition)}={PercentOkHandPosition}",
                $"{nameof(PercentXiphoidHandPositionError)}={PercentXiphoidHandPositionError}",
                $"{nameof(MeanCompressionStrokeLength)}={MeanCompressionStrokeLength}",
                $"{nameof(StdDevCompressionStrokeLength)}={StdDevCompressionStrokeLength}",
                $"{nameof(AvgCompressionInactivityTime)}={AvgCompressionInactivityTime}",
                $"{nameof(TotalCompressionInactivityTime)}={TotalCompressionInactivityTime}",
                $"{nameof(MeanVentilationInflationTime)}={MeanVentilationInflationTime}",
                $"{nameof(StdDevVentilationInflationTime)}={StdDevVentilationInflationTime}",
                $"{nameof(NumPreVents)}={NumPreVents}",
                $"{nameof(AverageNumberOfVentilationsPerCycle)}={AverageNumberOfVentilationsPerCycle}",
                $"{nameof(MinNumberOfVentilationsPerCycle)}={MinNumberOfVentilationsPerCycle}",
                $"{nameof(MaxNumberOfVentilationsPerCycle)}={MaxNumberOfVentilationsPerCycle}",
                $"{nameof(AverageNumberOfCompressionsPerCycle)}={AverageNumberOfCompressionsPerCycle}",
                $"{nameof(MinNumberOfCompressionsPerCycle)}={MinNumberOfCompressionsPerCycle}",
                $"{nameof(MaxNumberOfCompressionsPerCycle)}={MaxNumberOfCompressionsPerCycle}",
                $"{nameof(FlowTimePerformance)}={FlowTimePerformance}",
                $"{nameof(VentsPerMinute)}={VentsPerMinute}"
            };

            var localContent = new StringBuilder();
            localContent.AppendLine($@"{base.ToString()}");

            foreach (var line in localLines) {
                // base.ToString() is evaluated again for each of the 37 field lines, plus once for
                // the header.
                localContent.AppendLine(@$"{base.ToString()}.{line}");
            }

            // This runs after every field has been formatted, so it only adds lines and changes
            // none of the values above it.
            if (Parameters.Length != 67) { // used for easy troubleshooting when the 2 sides drift apart
                localContent.AppendLine(@$"!! Parameters.Length = {Parameters.Length} (Expected 67)");
                localContent.AppendLine(Parameters.ToDebugString());
            }

            return $@"{localContent}";
        }
    }
}
