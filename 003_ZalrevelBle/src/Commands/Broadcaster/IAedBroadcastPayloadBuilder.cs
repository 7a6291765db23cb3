using System;

namespace Zalrevel.Ble.Commands.Broadcaster;

/// <summary>
/// Builds the 128-bit payload a phone broadcasts to AED trainers: one command with its parameter,
/// addressed from a central to one peripheral (or all of them).
/// </summary>
public interface IAedBroadcastPayloadBuilder
{
    public enum EClientTypes : byte
    {
        None = 0,
        AedRemoteApp = 1,
    }

    /// <summary>
    /// 0xFFFF (ushort.MaxValue) addresses every paired trainer at once.
    /// </summary>
    public enum EStandardShortPeripheralIds : ushort
    {
        AllPairedAedTrainerDevices = ushort.MaxValue,
    }

    /// <summary>
    /// The numeric values are the command ids, so renumbering a member changes which command is
    /// meant.
    /// </summary>
    public enum EAedCommandIds : ushort
    {
        None = 0,
        PairOrUnpair = 1,
        SelectScenario = 2,
        SelectAudioLanguage = 3,
        SetAudioVolume = 4,
        SetPatientAge = 5,
        SetMetronomeDuringCpr = 6,
        SelectOperationalMode = 7,
        SetPadsOverride = 8,
        SetCprPauseDuration = 9,
        SessionControl = 10,
        SyncSessionTime = 11,
        SetDeviceName = 12,
        SetConfiguredState = 13,
        SetBatteryType = 14,
    }

    /// <summary>
    /// Parameter values; their meaning depends on the command, so several names share a value
    /// (e.g. the language 0 is English and the "no parameter" None).
    /// </summary>
    public enum EAedCommandParameters : uint
    {
        /// <summary>
        /// Because names share values, ToString and the debugger may show any name with the same
        /// number. For example, the patient age Adult can print as Pair or On.
        /// </summary>
        None = 0,
        Pair = 1,
        Unpair = 2,

        Off = 0,
        On = 1,
        OFF = Off,
        ON = On,

        Adult = 1,
        Child = 2,
        ADULT = Adult,
        CHILD = Child,

        /// <summary>
        /// The pads, mode and CPR cycle names borrow other members only for their numbers:
        /// FORCE_PADS_ON is 1, FORCE_PADS_OFF is 2, AUTO is 1 and MANUAL is 2.
        /// </summary>
        PADS_BASED_ON_ECG = None,
        FORCE_PADS_ON = Adult,
        FORCE_PADS_OFF = Child,

        DeliveryConfirmation = 1,
        FactoryReset = 2,
        AUTO = DeliveryConfirmation,
        MANUAL = FactoryReset,

        CprPauseDuration15Sec = 1,
        CprPauseDuration30Sec = 2,
        CPR_CYCLE_INTERNATIONAL = CprPauseDuration15Sec,
        CPR_CYCLE_NORWEGIAN = CprPauseDuration30Sec,

        /// <summary>
        /// Session control values are END_SCENARIO 1, PAUSE_SCENARIO 2, RESUME_SCENARIO 3 and
        /// PREPARE_NEW_SCENARIO 4.
        /// </summary>
        Stop = 1,
        Pause = 2,
        Resume = 3,
        SyncTime = 4,
        END_SCENARIO = Stop,
        PAUSE_SCENARIO = Pause,
        RESUME_SCENARIO = Resume,
        PREPARE_NEW_SCENARIO = SyncTime,

        LithiumIron = 1,
        LithiumManganese = 2,

        /// <summary>
        /// Languages run from 0 to 16 without gaps. The LANGUAGE_ names from 3 upwards are aliases
        /// of the AudioLanguage members.
        /// </summary>
        LANGUAGE_ENGLISH = 0,
        LANGUAGE_NORWEGIAN = 1,
        LANGUAGE_SWEDISH = 2,
        AudioLanguageNetherlands = 3,
        AudioLanguageJapanese = 4,
        AudioLanguageFrench = 5,
        AudioLanguageFinnish = 6,
        AudioLanguageItalian = 7,
        AudioLanguageGerman = 8,
        AudioLanguageDanish = 9,
        AudioLanguagePortuguesePortugal = 10,
        AudioLanguageKorean = 11,
        AudioLanguageSpanish = 12,
        AudioLanguagePolish = 13,
        AudioLanguageChineseSimplified = 14,
        AudioLanguagePortugueseBrazil = 15,
        AudioLanguageTest = 16,
        LANGUAGE_DUTCH = AudioLanguageNetherlands,
        LANGUAGE_JAPANESE = AudioLanguageJapanese,
        LANGUAGE_FRENCH = AudioLanguageFrench,
        LANGUAGE_FINNISH = AudioLanguageFinnish,
        LANGUAGE_ITALIAN = AudioLanguageItalian,
        LANGUAGE_GERMAN = AudioLanguageGerman,
        LANGUAGE_DANISH = AudioLanguageDanish,
        LANGUAGE_PORTUGAL = AudioLanguagePortuguesePortugal,
        LANGUAGE_KOREAN = AudioLanguageKorean,
        LANGUAGE_SPANISH = AudioLanguageSpanish,
        LANGUAGE_POLISH = AudioLanguagePolish,
        LANGUAGE_CHINESE = AudioLanguageChineseSimplified,
        LANGUAGE_PORTUGAL_BRAZIL = AudioLanguagePortugueseBrazil,
    }

    IAedBroadcastPayloadBuilder WithBroadcastToAllUnpairedPeripherals();
    IAedBroadcastPayloadBuilder WithBroadcastToAllPairedPeripherals();
    IAedBroadcastPayloadBuilder WithPeripheral(string aedPeripheralSerialNumber);
    IAedBroadcastPayloadBuilder WithShortPeripheralId(EStandardShortPeripheralIds standardShortPeripheralId);
    IAedBroadcastPayloadBuilder WithCentralId(ushort aedCentralId);
    IAedBroadcastPayloadBuilder WithSyncSessionTime(uint syncSessionTimeInSeconds);
    IAedBroadcastPayloadBuilder WithScenario(uint scenarioIndex);
    IAedBroadcastPayloadBuilder WithAudioLanguage(EAedCommandParameters audioLanguage);
    IAedBroadcastPayloadBuilder WithPatientAge(EAedCommandParameters patientAge);
    IAedBroadcastPayloadBuilder WithMetronomeDuringCpr(EAedCommandParameters metronomeDuringCpr);
    IAedBroadcastPayloadBuilder WithDeviceRenamedTo(uint newDeviceName);
    IAedBroadcastPayloadBuilder WithConfiguredState(EAedCommandParameters configuredState);
    IAedBroadcastPayloadBuilder WithPadsOverride(EAedCommandParameters padsOverride);
    IAedBroadcastPayloadBuilder WithCprPauseDuration(EAedCommandParameters cprPauseDuration);
    IAedBroadcastPayloadBuilder WithSessionControl(EAedCommandParameters sessionControl);
    IAedBroadcastPayloadBuilder WithBatteryType(EAedCommandParameters batteryType);
    IAedBroadcastPayloadBuilder WithOperationalMode(EAedCommandParameters operationalMode);
    IAedBroadcastPayloadBuilder WithAudioVolume(uint audioVolume);
    IAedBroadcastPayloadBuilder WithPairCommand();
    IAedBroadcastPayloadBuilder WithUnpairCommand();
    IAedBroadcastPayloadBuilder WithCommand(EAedCommandIds commandId, EAedCommandParameters commandParameterValue);
    IAedBroadcastPayloadBuilder WithCommand(EAedCommandIds commandId, uint commandParameterValue);
    IAedBroadcastPayloadBuilder WithRawCommand(EAedCommandIds commandId, uint commandParameterValue);
    /// <summary>
    /// Build yields the payload as a Guid, the form Broadcaster advertises as its second service
    /// UUID.
    /// </summary>
    Guid Build();
}
