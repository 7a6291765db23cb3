/*
 * Models lifetime-info replies in which the first parameter byte names the item type and the bytes
 * after it hold that item's counters. RplLifetimeInfo reads the type, and each nested subclass
 * reads its own fields from offset 1 onward, recomputed on every access.
 * RplLifetimeInfoFromByteArray picks the subclass from the first byte of an input array, sending
 * all ten manikin error types to one class and any other value to the plain base class.
 */
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using Zalrevel.Helpers;
using System.Linq;

namespace Zalrevel.Usb.Messages.Replies {
    public class RplLifetimeInfo : ReplyMessage {
        /// <summary>
        /// For an empty payload FirstOrDefault yields 0, so the type becomes value 0 and no
        /// exception is thrown.
        /// </summary>
        public LifetimeItemType LifetimeItemType => (LifetimeItemType)Parameters.FirstOrDefault();

        /// <summary>
        /// Runtime minutes are at bytes 1–4 and button presses at 5–8, nine bytes in all; ToString
        /// is inherited, so neither counter is printed.
        /// </summary>
        public sealed class RplLifetimeInfoSkillguideStatistics : RplLifetimeInfo {
            public uint RuntimeMinutes => Parameters.ToUInt32(1);
            public uint ButtonPressCounter => Parameters.ToUInt32(5);
        }

        public sealed class RplLifetimeInfoRunTimeStatistics : RplLifetimeInfo {
            public uint RuntimeBatteriesMinutes => Parameters.ToUInt32(1);
            public uint RuntimeAdapterMinutes => Parameters.ToUInt32(5);
            public uint PowerOnCounter => Parameters.ToUInt32(9);

            /// <summary>
            /// Only PowerOnCounter is printed; the two runtime fields are left out.
            /// </summary>
            public override string ToString() {
                return $"{base.ToString()} | {PowerOnCounter}";
            }
        }

        public sealed class RplLifetimeInfoManikinError : RplLifetimeInfo {
            public ushort ErrorCode => Parameters.ToUInt16(1);
            /// <summary>
            /// A plain cast of byte 3, so a value outside the enum passes through as a bare number.
            /// </summary>
            public PostExecutionInfo PostExecutionInfo => (PostExecutionInfo)Parameters.ToByte(3);
            /// <summary>
            /// A single byte at offset 4 widened to short, so it ranges from 0 to 255 despite the
            /// signed type.
            /// </summary>
            public short ManikinErrorDummy => Parameters.ToByte(4);
            /// <summary>
            /// Bytes 5–8; the whole error record spans nine bytes.
            /// </summary>
            public uint ExtendedErrorInformation => Parameters.ToUInt32(5);
        }

        public sealed class RplLifetimeInfoNumComps : RplLifetimeInfo {
            public uint NumberOfCompressionsDuringLifetime => Parameters.ToUInt32(1);

            public override string ToString() {
                return $"{base.ToString()} | {NumberOfCompressionsDuringLifetime}";
            }
        }

        public sealed class RplLifetimeInfoNumVents : RplLifetimeInfo {
            /// <summary>
            /// Copies bytes 1–4 into a new four-byte array and reads it at offset 0, which covers
            /// the same bytes the sibling classes read at offset 1.
            /// </summary>
            public uint NumberOfVentilationsDuringLifetime => Parameters
                .Skip(1)
                .Take(4)
                .ToArray()
                .ToUInt32(0);

            public override string ToString() {
                return $"{base.ToString()} | {NumberOfVentilationsDuringLifetime}";
            }
        }

        /// <summary>
        /// Thirteen consecutive fields from offset 1, all 16-bit except the one-byte percentages at
        /// 15 and 16, ending at byte 26 for a 27-byte payload.
        /// </summary>
        public sealed class RplLifetimeInfoRechargeableBatteryStatistics : RplLifetimeInfo {
            public ushort CycleCounter => Parameters.ToUInt16(1);
            public ushort SlowChargeCounter => Parameters.ToUInt16(3);
            public ushort FastChargeCounter => Parameters.ToUInt16(5);
            public ushort AccumulatedSlowChargeTimeHours => Parameters.ToUInt16(7);
            public ushort AccumulatedFastChargeTimeHours => Parameters.ToUInt16(9);
            public ushort AccumulatedChargeTimeDuringLowTemperatureHours => Parameters.ToUInt16(11);
            public ushort AccumulatedChargeTimeDuringHighTemperatureHours => Parameters.ToUInt16(13);
            public byte AvgMinLevelPercent => Parameters.ToByte(15);
            public byte AvgMaxLevelPercent => Parameters.ToByte(16);
            public ushort RechargeableBatteryStatisticsCriticalBatteryLevelCounter => Parameters.ToUInt16(17);
            public ushort AccumulatedDischargeCurrentAh => Parameters.ToUInt16(19);
            public ushort DesignCapacity => Parameters.ToUInt16(21);
            public ushort FullChargeCapacity => Parameters.ToUInt16(23);
            public ushort BatteryDisconnectCounter => Parameters.ToUInt16(25);
        }   

        public sealed class RplLifetimeInfoDisposableBatteryStatistics : RplLifetimeInfo {
            public ushort BatterChargeCounter => Parameters.ToUInt16(1);
            public ushort DisposableBatteryStatisticsCriticalBatteryLevelCounter => Parameters.ToUInt16(3);

            public override string ToString() {
                return $"{base.ToString()} | {nameof(BatterChargeCounter)}={BatterChargeCounter} | {nameof(DisposableBatteryStatisticsCriticalBatteryLevelCounter)}={DisposableBatteryStatisticsCriticalBatteryLevelCounter}";
            }
        }

        /// <summary>
        /// Only the first byte of input is read, to choose the subclass; the new instance gets
        /// nothing else from the array. An empty array gives 0, which lands on whichever case has
        /// that value or on the fallback.
        /// </summary>
        public static RplLifetimeInfo RplLifetimeInfoFromByteArray(byte[] input) {
            return (LifetimeItemType)input.FirstOrDefault() switch {
                LifetimeItemType.RunTimeStatistics => new RplLifetimeInfoRunTimeStatistics(),
                LifetimeItemType.SkillGuideStatistics => new RplLifetimeInfoSkillguideStatistics(),
                LifetimeItemType.ManikinError1 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError2 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError3 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError4 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError5 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError6 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError7 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError8 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError9 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.ManikinError10 => new RplLifetimeInfoManikinError(),
                LifetimeItemType.NumComps => new RplLifetimeInfoNumComps(),
                LifetimeItemType.NumVents => new RplLifetimeInfoNumVents(),
                LifetimeItemType.RechargeableBatteryStatistics => new RplLifetimeInfoRechargeableBatteryStatistics(),
                LifetimeItemType.DisposableBatteryStatistics => new RplLifetimeInfoDisposableBatteryStatistics(),
                _ => new RplLifetimeInfo(),
            };
        }
    }
}
