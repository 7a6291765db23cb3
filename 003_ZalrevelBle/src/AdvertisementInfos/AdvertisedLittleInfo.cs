/*
 * Decodes the manufacturer-specific bytes of a device's advertisement into bindable properties.
 * UpdateValuesFrom walks ManufacturerData with one shared cursor. It reads a status byte and a
 * packet-type byte, then fills only the property group that belongs to that type; values from
 * other packet types keep what they held until their own packet arrives. Every property has a
 * private setter that stores through the BindableObject base and writes a log line through the
 * owning Device only when SetValue returns true. The Device given to the constructor serves only
 * as the target of these log calls.
 */
using System;
using JetBrains.Annotations;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Helpers;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.AdvertisementInfos
{
    /// <summary>
    /// Consumers can only read the public getters. Writes happen only through UpdateValuesFrom,
    /// which is internal, so code outside this assembly cannot change any value.
    /// </summary>
    public class AdvertisedLittleInfo : BindableObject
                                      , ILoggableObject
    {
        #region fields

        /// <summary>
        /// Used solely for Warn, Info and Trace calls; no device state is read from it anywhere in
        /// this class.
        /// </summary>
        private readonly Device _device;

        #endregion

        /// <summary>
        /// The device is stored as given and is first used when a property change or an unknown
        /// packet type is logged.
        /// </summary>
        public AdvertisedLittleInfo(Device device)
        {
            _device = device;
        }

        /// <summary>
        /// Each reader call takes pos by ref and moves it past what it read, so the order of
        /// assignments below is the wire order of the fields. Swapping two lines, or dropping one,
        /// shifts every later field onto the wrong bytes.
        /// </summary>
        internal void UpdateValuesFrom(AdvertisementInfo advertisementInfo)
        {
            // Decoding starts at index 3, so bytes 0 to 2 of ManufacturerData are skipped and
            // never read here.
            var pos = 3; //N.B : remember to adjust these checks when altering the adv packet layout of zalrevel simulators  

            // The status is read before the length check, so even a packet of four bytes or fewer
            // updates DeviceStatus. The OrDefault reader is used for this byte, which lies outside
            // a packet of three bytes or fewer.
            DeviceStatus              = (ZalrevelDeviceStatus) advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
            var packetLength          = advertisementInfo.ManufacturerData.Length;
            // A length of 4 holds indices 0 to 3, so it ends after the status byte and the method
            // stops. At length 5 or more the type byte at index 4 exists, which is why the plain
            // ToByte is used next.
            if (packetLength <= 4) return;

            // An undefined byte still casts to the enum without error and falls through to the
            // default branch.
            var manufacturerDataType = (ZalrevelManufacturerDataType) advertisementInfo.ManufacturerData.ToByte(ref pos);

            // Every known branch sets TimeStampInMs first, so that property reflects the most
            // recent packet of any type, while the other properties change only for their own
            // type.
            switch (manufacturerDataType)
            {
                // If each reader advances pos by the width of its type, the timestamp takes
                // indices 5 to 8, the three ushort counters take 9 to 14, rate and depth take 15
                // and 16, no-flow time takes 17 and ventilations take 18 and 19.
                case ZalrevelManufacturerDataType.LittleScoring:
                    TimeStampInMs                      = advertisementInfo.ManufacturerData.ToUInt32(ref pos);
                    TotalCompressions                  = advertisementInfo.ManufacturerData.ToUInt16(ref pos);
                    TotalCompressionsWithAdequateDepth = advertisementInfo.ManufacturerData.ToUInt16(ref pos);
                    TotalCompressionsWithLeaning       = advertisementInfo.ManufacturerData.ToUInt16(ref pos);
                    AverageCompressionRate             = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    AverageCompressionDepth            = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    PercentNoFlowTime                  = advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
                    TotalVentilations                  = advertisementInfo.ManufacturerData.ToUInt16(ref pos);
                    return;

                // After the timestamp come nine single bytes and one ushort.
                // NumberOfVentilationsWithAdequateVolume is the only two-byte field here, so
                // PerSetVentScoreReduction starts two positions after it rather than one.
                case ZalrevelManufacturerDataType.LittleStatistics:
                    TimeStampInMs                          = advertisementInfo.ManufacturerData.ToUInt32(ref pos);
                    CompressionScore                       = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    IncompleteReleaseScoreReduction        = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    DepthScoreReduction                    = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    TooLowCompressionRateScoreReduction    = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    TooHighCompressionRateScoreReduction   = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    PerSetCompressionsScoreReduction       = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    VentilationScore                       = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    CprScore                               = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    NumberOfVentilationsWithAdequateVolume = advertisementInfo.ManufacturerData.ToUInt16(ref pos);
                    PerSetVentScoreReduction               = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    return;

                // The nine reads after the timestamp use the plain readers. The five trailing
                // score reductions use the OrDefault variant, like the status byte.
                case ZalrevelManufacturerDataType.LittleDeviceInfo:
                    TimeStampInMs                            = advertisementInfo.ManufacturerData.ToUInt32(ref pos);
                    // C# evaluates constructor arguments left to right, so the four consecutive
                    // bytes become Major, Minor, Build and Revision in that order. For example,
                    // bytes 1, 4, 0, 2 give a version that prints as 1.4.0.2.
                    FirmwareVersion                          = new Version(advertisementInfo.ManufacturerData.ToByte(ref pos)
                                                                         , advertisementInfo.ManufacturerData.ToByte(ref pos)
                                                                         , advertisementInfo.ManufacturerData.ToByte(ref pos)
                                                                         , advertisementInfo.ManufacturerData.ToByte(ref pos));
                    // The byte is cast without validation, so a value with no enum member is
                    // stored as it is.
                    ZalrevelSessionState                      = (ZalrevelSessionState) advertisementInfo.ManufacturerData.ToByte(ref pos);
                    BatteryLevel                             = advertisementInfo.ManufacturerData.ToByte(ref pos);
                    CompressionFlowFractionScoreReduction    = advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
                    ExcessiveVentilationVolumeScoreReduction = advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
                    HandPositionScoreReduction               = advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
                    PreVentsTooFewScoreReduction             = advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
                    PreVentsTooManyScoreReduction            = advertisementInfo.ManufacturerData.ToByteOrDefault(ref pos);
                    return;

                case ZalrevelManufacturerDataType.LittleSerialNumber:
                    TimeStampInMs                            = advertisementInfo.ManufacturerData.ToUInt32(ref pos);
                    // The UTF-8 text goes through SanitizeSerialNumber before storage, so
                    // SerialNumber holds the sanitized form and never the raw advertised string.
                    SerialNumber                             = advertisementInfo.ManufacturerData.ToUtf8String(ref pos).SanitizeSerialNumber();
                    return;

                default:
                    // Unknown types are only logged as warnings. DeviceStatus was already updated
                    // above, and every other property keeps its previous value.
                    _device.Warn($"Device of type {advertisementInfo.DeviceType} sent unknown {nameof(ZalrevelManufacturerDataType)} {manufacturerDataType}");
                    return;
            }
        }

        /// <summary>
        /// Reads as Unknown until a packet has been decoded, because the getter passes that default
        /// to GetValue.
        /// </summary>
        public ZalrevelDeviceStatus DeviceStatus
        {
            get => GetValue(ZalrevelDeviceStatus.Unknown);
            private set
            {
                // Logging depends on SetValue's result, and the same pattern repeats in every
                // setter below. Whether a repeated identical value logs again depends on what
                // SetValue returns for it.
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(DeviceStatus)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// Shared by all four packet types. It is the only property logged at Trace level; all the
        /// others use Info.
        /// </summary>
        public uint TimeStampInMs
        {
            get => GetValue(0u);
            private set
            {
                if (SetValue(value))
                    _device.Trace($"{nameof(AdvertisedLittleInfo)}.{nameof(TimeStampInMs)} : {value}", "ExtendedAdvertisement");
            }
        }

        public Version FirmwareVersion
        {
            get => GetValue<Version>();
            private set
            {
                // A null value is dropped before SetValue, so once a version is set this setter
                // cannot clear it back to null.
                if (value != null && SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(FirmwareVersion)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// Stored as the single raw byte from the device-info packet, with no scaling or range
        /// check applied here.
        /// </summary>
        public byte BatteryLevel
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(BatteryLevel)} : {value}", "ExtendedAdvertisement");
            }
        }

        public ZalrevelSessionState ZalrevelSessionState
        {
            get => GetValue<ZalrevelSessionState>();
            private set
            {
                // The numeric value in parentheses keeps states that have no enum name readable in
                // the log.
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(ZalrevelSessionState)} : {value}({(byte)value})", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// This reduction and the four that follow come from the tail of the device-info packet,
        /// not from the statistics packet that carries the other score reductions.
        /// </summary>
        public byte CompressionFlowFractionScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(CompressionFlowFractionScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte ExcessiveVentilationVolumeScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(ExcessiveVentilationVolumeScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte HandPositionScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(HandPositionScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte PreVentsTooFewScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(PreVentsTooFewScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte PreVentsTooManyScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(PreVentsTooManyScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// Filled from the scoring packet as a two-byte counter, so its value stays within 0 to
        /// 65535. The two counters that follow share this width and source.
        /// </summary>
        public ushort TotalCompressions
        {
            get => GetValue<ushort>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(TotalCompressions)} : {value}", "ExtendedAdvertisement");
            }
        }

        public ushort TotalCompressionsWithAdequateDepth
        {
            get => GetValue<ushort>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(TotalCompressionsWithAdequateDepth)} : {value}", "ExtendedAdvertisement");
            }
        }

        public ushort TotalCompressionsWithLeaning
        {
            get => GetValue<ushort>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(TotalCompressionsWithLeaning)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// A single byte from the scoring packet, so the value is limited to 0 to 255 by the wire
        /// format. The average depth below has the same limit.
        /// </summary>
        public byte AverageCompressionRate
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(AverageCompressionRate)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte AverageCompressionDepth
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(AverageCompressionDepth)} : {value}", "ExtendedAdvertisement");
            }
        }

        public ushort TotalVentilations
        {
            get => GetValue<ushort>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(TotalVentilations)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// The only scoring field read with the OrDefault variant.
        /// </summary>
        public byte PercentNoFlowTime
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(PercentNoFlowTime)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// Assigned only in the LittleSerialNumber branch and marked CanBeNull, so callers must
        /// handle the case where no serial number is present.
        /// </summary>
        [CanBeNull]
        public string SerialNumber
        {
            get => GetValue<string>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(SerialNumber)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// This score and every property from here down are filled only by the statistics packet,
        /// each from one byte except the adequate-volume count.
        /// </summary>
        public byte CompressionScore
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(CompressionScore)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte IncompleteReleaseScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(IncompleteReleaseScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte DepthScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(DepthScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte TooLowCompressionRateScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(TooLowCompressionRateScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte TooHighCompressionRateScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(TooHighCompressionRateScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte PerSetCompressionsScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(PerSetCompressionsScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte VentilationScore
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(VentilationScore)} : {value}", "ExtendedAdvertisement");
            }
        }

        public byte CprScore
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(CprScore)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// The only two-byte field of the statistics group. Its width is why the following
        /// reduction sits two positions further on.
        /// </summary>
        public ushort NumberOfVentilationsWithAdequateVolume
        {
            get => GetValue<ushort>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(NumberOfVentilationsWithAdequateVolume)} : {value}", "ExtendedAdvertisement");
            }
        }

        /// <summary>
        /// The last field read from the statistics packet; nothing after it is decoded for that
        /// type.
        /// </summary>
        public byte PerSetVentScoreReduction
        {
            get => GetValue<byte>();
            private set
            {
                if (SetValue(value))
                    _device.Info($"{nameof(AdvertisedLittleInfo)}.{nameof(PerSetVentScoreReduction)} : {value}", "ExtendedAdvertisement");
            }
        }
    }
}
