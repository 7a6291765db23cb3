/*
 * Decodes the manufacturer-specific bytes of an AED device's extended advertisement into bindable
 * properties. UpdateValuesFrom moves one shared read index through two parts of the payload. The
 * first is a fixed header holding status, a timestamp, counters and a flag byte. The second is a
 * run of nibble-tagged chunks that carry the serial number and firmware versions. Each property
 * setter stores its value through BindableObject and logs the new value against the owning Device
 * only when SetValue returns true. Warnings about an unexpected data type go to the device, while
 * malformed chunks are logged through this object.
 */
using System.Linq;

using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Helpers;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.AdvertisementInfos;

public class AdvertisedAedInfo : BindableObject, ILoggableObject
{
    #region fields

    /// <summary>
    /// Chunk type ids taken from the upper four bits of each chunk header in the scan-response
    /// section. Unknown and any unlisted value fall to the default branch, which warns and skips
    /// the chunk.
    /// </summary>
    private enum ZalrevelScanResponsePduTypeId : byte
    {
        Unknown = 0,

        SerialNumber = 1,
        FirmwareVersionFullFormat = 2, //NB : There are two different formats for the firmware version in the scan-response (some support full, some support short)
        FirmwareVersionShortFormat = 3, //NB : There are two different formats for the firmware version in the scan-response (some support full, some support short)
        ProfileCompatibilityMatrix = 4,
    }

    /// <summary>
    /// Owning device, used as the log target for every property change and for the data-type
    /// warning.
    /// </summary>
    private readonly Device _device;

    #endregion

    #region construction

    /// <summary>
    /// Only stores the device, so every property returns its getter default until UpdateValuesFrom
    /// runs.
    /// </summary>
    public AdvertisedAedInfo(Device device) => _device = device;

    internal void UpdateValuesFrom(AdvertisementInfo advertisementInfo)
    {
        var indexOfManufacturerData = 3; //NB : we skip the data-size/data-type/data-manufacture-id-lowbyte . Index should always be 3 after manufacturing

        // Each To* read advances indexOfManufacturerData by its field width. The order of the
        // statements below is therefore the byte layout of the payload and must not be rearranged.
        DeviceStatus = (ZalrevelDeviceStatus) advertisementInfo.ManufacturerData.ToByteOrDefault(ref indexOfManufacturerData);
        var zalrevelManufacturerDataType = (ZalrevelManufacturerDataType) advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
        // A mismatched data type is only logged; parsing continues with the AED layout regardless.
        if (zalrevelManufacturerDataType != ZalrevelManufacturerDataType.AedExtendedResponse)
            _device.Warn($"Device of type {advertisementInfo.DeviceType} sent unknown ZalrevelManufacturerDataType {zalrevelManufacturerDataType}");

        // Worked offsets: status at 3, data type at 4, timestamp at 5 to 8 and hash at 9 to 10.
        // Then come one byte each for volume, scenario count, current scenario, shock counter and
        // language, at 11 to 15.
        TimeStampInMs = advertisementInfo.ManufacturerData.ToUInt32(ref indexOfManufacturerData);
        HashOfPairedRemoteClient = advertisementInfo.ManufacturerData.ToUInt16(ref indexOfManufacturerData); //NB : @0xffff indicates -no one paired with-
        AudioVolumePercentage = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);

        NumberOfAvailableScenarios = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
        CurrentScenarioIndex = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);

        ShockCounter = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);

        //NB start - flags2
        AudioLanguageId = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);

        // The flag byte at offset 16 is turned into a bit-character array and reversed; each
        // boolean below tests one position of that array against '1'.
        var flags = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData).ToBitsString().Reverse().ToArray();
        // The scenario state is rebuilt from positions 4 through 7 of the same reversed array.
        AedScenarioState = (AedScenarioState) flags.ToByteFromBitsString(firstBitInc: 4, lastBitInc: 7);
        // Together with the later one-byte skip, this leaves the index at 20, where the chunk
        // section starts.
        indexOfManufacturerData += 2; //NB : 2 bytes reserved for future use - currently @0
        // Derived from the hash read earlier: 0xFFFF gives false, and any other value, such as
        // 0x1234, gives true.
        IsPaired = HashOfPairedRemoteClient != ushort.MaxValue;
        IsPadsConnectorPluggedIn = flags[0] == '1';
        IsPadsPlacedOnManikin = flags[1] == '1';
        IsShockableRhythm = flags[2] == '1';
        IsAedModeFullyAutomatic = flags[3] == '1';
        IsChildModeEnabled = flags[4] == '1';
        IsMetronomeEnabledDuringCpr = flags[5] == '1';
        IsDeviceConfigured = flags[6] == '1';
        indexOfManufacturerData += 1; //NB : 1 byte reserved for future use - currently @0
        //NB end 

        while (indexOfManufacturerData < advertisementInfo.ManufacturerData.Length)
        {
            // Each chunk starts with a header byte whose upper nibble selects the type and whose
            // lower nibble gives the payload length. For header 0x18 that is SerialNumber (1) with
            // 8 payload bytes, so a chunk carries at most 15 bytes after its header.
            var chunkHeader = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
            var chunkType = (ZalrevelScanResponsePduTypeId) chunkHeader.GetUpperNibbleBitsAsNewByte();
            var chunkLength = chunkHeader.GetLowerNibbleBitsAsNewByte();
            // chunkEnd is the index just past this chunk's payload; branches that skip a chunk
            // jump here so the next iteration lands on the following header.
            var chunkEnd = indexOfManufacturerData + chunkLength;
            // A length running past the buffer stops the loop, and properties already set from
            // earlier chunks keep their values.
            if (chunkEnd > advertisementInfo.ManufacturerData.Length)
            {
                this.Warn($"Failed to parse '{chunkHeader}' : typeId={chunkType}; chunkLength={chunkLength} exceeds the remaining data; full={advertisementInfo.ManufacturerData.ToDebugString()}");
                break;
            }

            switch (chunkType)
            {
                case ZalrevelScanResponsePduTypeId.SerialNumber:
                    // This case never sets the index to chunkEnd, so the string read must consume
                    // exactly chunkLength bytes to keep the next header aligned.
                    SerialNumber = advertisementInfo.ManufacturerData
                        .ToUtf8String(ref indexOfManufacturerData, chunkLength)
                        .SanitizeSerialNumber();
                    break;

                case ZalrevelScanResponsePduTypeId.FirmwareVersionFullFormat:
                    // The guard counts the bytes left in the whole buffer, not chunkLength; with
                    // fewer than six left, the chunk is skipped by jumping to chunkEnd.
                    if (advertisementInfo.ManufacturerData.Length - indexOfManufacturerData < 6)
                    {
                        indexOfManufacturerData = chunkEnd;
                        break;
                    }
                    // Reads one byte, one byte and two Int16 values, six bytes in total. This
                    // leaves the index six bytes after the header whatever chunkLength says.
                    var firmwareVersionPart1 = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
                    var firmwareVersionPart2 = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
                    var firmwareVersionPart3 = advertisementInfo.ManufacturerData.ToInt16(ref indexOfManufacturerData);
                    var firmwareVersionPart4 = advertisementInfo.ManufacturerData.ToInt16(ref indexOfManufacturerData);
                    //NB : we differentiate between long and short format to ensure backward compatibility with production devices
                    FirmwareVersionFullFormat = new(firmwareVersionPart1, firmwareVersionPart2, firmwareVersionPart3, firmwareVersionPart4);
                    break;
                
                case ZalrevelScanResponsePduTypeId.FirmwareVersionShortFormat:
                    // Same guard with two bytes: major and minor are one byte each, and the
                    // resulting Version has only two components.
                    if (advertisementInfo.ManufacturerData.Length - indexOfManufacturerData < 2)
                    {
                        indexOfManufacturerData = chunkEnd;
                        break;
                    }
                    var firmwareVersionMajor = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
                    var firmwareVersionMinor = advertisementInfo.ManufacturerData.ToByte(ref indexOfManufacturerData);
                    //NB : we differentiate between long and short format to ensure backward compatibility with production devices
                    FirmwareVersionShortFormat = new(firmwareVersionMajor, firmwareVersionMinor);
                    break;

                case ZalrevelScanResponsePduTypeId.ProfileCompatibilityMatrix:
                    // The matrix payload is skipped by jumping to chunkEnd, so its bytes are not
                    // decoded here.
                    indexOfManufacturerData = chunkEnd;
                    break;
                
                default:
                    // Also reached for Unknown (0). A zero header byte has length 0, so each such
                    // byte advances the index by one and logs its own warning.
                    this.Warn($"Failed to parse '{chunkHeader}' : typeId={chunkType}; chunkLength={chunkLength}; full={advertisementInfo.ManufacturerData.ToDebugString()}");
                    indexOfManufacturerData = chunkEnd;
                    break;
            }
        }
    }

    #endregion

    #region properties

    /// <summary>
    /// Every property follows this pattern. The getter returns the stored value or the given
    /// default, and the private setter returns without logging whenever SetValue returns false.
    /// </summary>
    public ZalrevelDeviceStatus DeviceStatus
    {
        get => GetValue(ZalrevelDeviceStatus.Unknown);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(DeviceStatus)} : {value}", "ExtendedAdvertisement", methodName: nameof(DeviceStatus));
        }
    }

    public string SerialNumber
    {
        get => GetValue<string>(defaultValue: default);
        private set
        {
            // Null or empty serials are ignored, so an advertisement without a serial chunk, or
            // with an empty one, keeps the last known serial.
            if (string.IsNullOrEmpty(value) || !SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(SerialNumber)} : {value}", "ExtendedAdvertisement", methodName: nameof(SerialNumber));
        }
    }

    public System.Version FirmwareVersionFullFormat
    {
        get => GetValue<System.Version>(defaultValue: default);
        private set
        {
            // A null version is ignored, so the last decoded full-format version persists across
            // advertisements that lack this chunk.
            if (value == default || !SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(FirmwareVersionFullFormat)} : {value}", "ExtendedAdvertisement", methodName: nameof(FirmwareVersionFullFormat));
        }
    }

    public System.Version FirmwareVersionShortFormat
    {
        get => GetValue<System.Version>(defaultValue: default);
        private set
        {
            // Same rule as the full format; both properties can hold values at once if a device
            // sends both chunk types.
            if (value == default || !SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(FirmwareVersionShortFormat)} : {value}", "ExtendedAdvertisement", methodName : nameof(FirmwareVersionShortFormat));
        }
    }

    public ProfileCompatibilityMatrix? ProfileCompatibilityMatrix
    {
        get => GetValue<ProfileCompatibilityMatrix?>(defaultValue: default);
        private set
        {
            // Null and NotSet are both treated as no information and leave the stored value
            // unchanged.
            if (!value.HasValue || value == Zalrevel.Ble.Constants.Enums.ProfileCompatibilityMatrix.NotSet || !SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(ProfileCompatibilityMatrix)} : {value}", "ExtendedAdvertisement", methodName: nameof(ProfileCompatibilityMatrix));
        }
    }

    public ushort HashOfPairedRemoteClient
    {
        // Holds 0 before the first update; UpdateValuesFrom stores the raw two-byte value and
        // derives IsPaired from it.
        get => GetValue<ushort>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(HashOfPairedRemoteClient)} : {value}", "ExtendedAdvertisement", methodName: nameof(HashOfPairedRemoteClient));
        }
    }
    
    public bool IsPaired
    {
        // Set only by the hash comparison in UpdateValuesFrom, not from a flag bit.
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsPaired)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsPaired));
        }
    }

    public uint TimeStampInMs
    {
        // Four-byte unsigned value read from offsets 5 to 8 of the payload.
        get => GetValue<uint>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(TimeStampInMs)} : {value}", "ExtendedAdvertisement", methodName : nameof(TimeStampInMs));
        }
    }

    public byte AudioVolumePercentage
    {
        get => GetValue<byte>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(AudioVolumePercentage)} : {value}", "ExtendedAdvertisement", methodName : nameof(AudioVolumePercentage));
        }
    }

    public byte NumberOfAvailableScenarios
    {
        // Read together with CurrentScenarioIndex from consecutive bytes at offsets 12 and 13.
        get => GetValue<byte>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(NumberOfAvailableScenarios)} : {value}", "ExtendedAdvertisement", methodName : nameof(NumberOfAvailableScenarios));
        }
    }

    public byte CurrentScenarioIndex
    {
        get => GetValue<byte>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(CurrentScenarioIndex)} : {value}", "ExtendedAdvertisement", methodName : nameof(CurrentScenarioIndex));
        }
    }

    public byte ShockCounter
    {
        // Stored as one byte, so the value ranges from 0 to 255.
        get => GetValue<byte>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(ShockCounter)} : {value}", "ExtendedAdvertisement", methodName : nameof(ShockCounter));
        }
    }

    public byte AudioLanguageId
    {
        get => GetValue<byte>(defaultValue: 0);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(AudioLanguageId)} : {value}", "ExtendedAdvertisement", methodName : nameof(AudioLanguageId));
        }
    }

    public bool IsPadsConnectorPluggedIn
    {
        // Taken from position 0 of the reversed flag array; the following flags use positions 1 to
        // 6 in declaration order.
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsPadsConnectorPluggedIn)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsPadsConnectorPluggedIn));
        }
    }

    public bool IsPadsPlacedOnManikin
    {
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsPadsPlacedOnManikin)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsPadsPlacedOnManikin));
        }
    }

    public bool IsShockableRhythm
    {
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsShockableRhythm)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsShockableRhythm));
        }
    }

    public bool IsAedModeFullyAutomatic
    {
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsAedModeFullyAutomatic)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsAedModeFullyAutomatic));
        }
    }

    public bool IsChildModeEnabled
    {
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsChildModeEnabled)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsChildModeEnabled));
        }
    }

    public bool IsMetronomeEnabledDuringCpr
    {
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsMetronomeEnabledDuringCpr)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsMetronomeEnabledDuringCpr));
        }
    }

    public bool IsDeviceConfigured
    {
        // Position 6 of the reversed flag array; position 7 is read only as part of
        // AedScenarioState.
        get => GetValue<bool>(defaultValue: false);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(IsDeviceConfigured)} : {value}", "ExtendedAdvertisement", methodName : nameof(IsDeviceConfigured));
        }
    }

    public AedScenarioState AedScenarioState
    {
        // Defaults to NotStarted until the first update decodes positions 4 to 7 of the flag
        // array.
        get => GetValue<AedScenarioState>(defaultValue: AedScenarioState.NotStarted);
        private set
        {
            if (!SetValue(value))
                return;

            _device.Info($"{nameof(AdvertisedAedInfo)}.{nameof(AedScenarioState)} : {value}", "ExtendedAdvertisement", methodName : nameof(AedScenarioState));
        }
    }
    
    #endregion
}
