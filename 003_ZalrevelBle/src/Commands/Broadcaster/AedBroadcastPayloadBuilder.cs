/*
 * Builds a 128-bit Guid that encodes an AED trainer broadcast command: the target peripheral and
 * central IDs, a client type, a command ID and a 32-bit parameter, each written as fixed-width hex
 * after a constant prefix. Every With method copies the private Options value into a new builder
 * and changes that copy, so a builder never changes once made and partial chains can be reused.
 * Command methods pass through WithCommand, which allows one command per chain and validates the
 * parameter against the targeting already set, before WithRawCommand stores it. Build checks that
 * the client type, central ID and peripheral ID are non-zero, then BuildImpl formats the string
 * and parses it as a Guid.
 */
using System;
using System.Text;
using Zalrevel.Ble.Helpers;
using static Zalrevel.Ble.Commands.Broadcaster.IAedBroadcastPayloadBuilder;

namespace Zalrevel.Ble.Commands.Broadcaster;

public sealed class AedBroadcastPayloadBuilder : IAedBroadcastPayloadBuilder
{
    /// <summary>
    /// Holds all encoded state; because Options is a record struct, assigning it copies the values,
    /// which keeps each returned builder independent of the one it came from.
    /// </summary>
    private AedBroadcastPayloadBuilder.Options _options;

    /// <summary>
    /// Inclusive bounds checked by ValidateCommandParameters for SetAudioVolume; 100 passes, 101 is
    /// rejected.
    /// </summary>
    private const int AudioVolumeMin = 0;
    private const int AudioVolumeMax = 100;

    /// <summary>
    /// Only used by WithEtc() methods internally!
    /// </summary>
    private AedBroadcastPayloadBuilder(Options otherOptions) => _options = otherOptions;

    /// <summary>
    /// Starts with client type AedRemoteApp, no command and peripheral ID 0; the central ID keeps
    /// its default 0, so Build throws until WithCentralId or WithBroadcastToAllUnpairedPeripherals
    /// has supplied one.
    /// </summary>
    public AedBroadcastPayloadBuilder()
    {
        _options = new AedBroadcastPayloadBuilder.Options
        {
            ClientType = EClientTypes.AedRemoteApp,
            AedPeripheralId = 0,
            CommandId = EAedCommandIds.None,
            CommandParameterValue = 0u
        };
    }

    #region identification

    /// <summary>
    /// Sets the central ID to ushort.MaxValue (0xFFFF) before the peripheral ID; a SetDeviceName
    /// command added after this call is rejected because the central ID is then MaxValue.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithBroadcastToAllUnpairedPeripherals() => WithCentralId(ushort.MaxValue).WithShortPeripheralId(EStandardShortPeripheralIds.AllPairedAedTrainerDevices);

    public IAedBroadcastPayloadBuilder WithBroadcastToAllPairedPeripherals() => WithShortPeripheralId(EStandardShortPeripheralIds.AllPairedAedTrainerDevices);

    /// <summary>
    /// A null, empty or whitespace serial number falls back to the all-paired peripheral ID instead
    /// of throwing.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithPeripheral(string aedPeripheralSerialNumber)
    {
        if (string.IsNullOrWhiteSpace(aedPeripheralSerialNumber))
        {
            return WithShortPeripheralId(EStandardShortPeripheralIds.AllPairedAedTrainerDevices);
        }

        // compute CRC16 of the serial number
        var crc16 = Crc16.CrcCcitt(Encoding.ASCII.GetBytes(aedPeripheralSerialNumber), 0x1021, 0xFFFF);
        // The serial number's ASCII bytes (non-ASCII characters become '?') are reduced to a
        // 16-bit short ID by Crc16.CrcCcitt with polynomial 0x1021 and seed 0xFFFF, so different
        // serials can map to the same short ID.
        return WithShortPeripheralId(crc16);
    }

    public IAedBroadcastPayloadBuilder WithShortPeripheralId(EStandardShortPeripheralIds standardShortPeripheralId) => WithShortPeripheralId((ushort)standardShortPeripheralId);

    /// <summary>
    /// Kept private so callers reach raw IDs only through the enum overload or the serial-number
    /// CRC.
    /// </summary>
    private IAedBroadcastPayloadBuilder WithShortPeripheralId(ushort aedPeripheralId)
    {
        // The private constructor receives a copy of _options, so changing the new builder's field
        // on the next line leaves this builder untouched.
        var otherOptions = new AedBroadcastPayloadBuilder(_options);
        otherOptions._options.AedPeripheralId = aedPeripheralId;
        return otherOptions;
    }

    /// <summary>
    /// Same copy-then-modify pattern as the peripheral setter, done on a local copy of the struct
    /// before the new builder is constructed.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithCentralId(ushort aedCentralId)
    {
        Options otherOptions = _options;
        otherOptions.AedCentralId = aedCentralId;
        return new AedBroadcastPayloadBuilder(otherOptions);
    }

    #endregion

    #region command

    /// <summary>
    /// Each convenience method below only fixes the command ID; the parameter is checked in
    /// WithCommand, so for example WithAudioVolume(150) throws ArgumentException.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithSyncSessionTime(uint syncSessionTimeInSeconds) => WithCommand(EAedCommandIds.SyncSessionTime, syncSessionTimeInSeconds);
    public IAedBroadcastPayloadBuilder WithScenario(uint scenarioIndex) => WithCommand(EAedCommandIds.SelectScenario, scenarioIndex);
    public IAedBroadcastPayloadBuilder WithAudioLanguage(EAedCommandParameters audioLanguage) => WithCommand(EAedCommandIds.SelectAudioLanguage, audioLanguage);
    public IAedBroadcastPayloadBuilder WithPatientAge(EAedCommandParameters patientAge) => WithCommand(EAedCommandIds.SetPatientAge, patientAge);
    public IAedBroadcastPayloadBuilder WithMetronomeDuringCpr(EAedCommandParameters metronomeDuringCpr) => WithCommand(EAedCommandIds.SetMetronomeDuringCpr, metronomeDuringCpr);
    public IAedBroadcastPayloadBuilder WithDeviceRenamedTo(uint newDeviceName) => WithCommand(EAedCommandIds.SetDeviceName, newDeviceName);
    public IAedBroadcastPayloadBuilder WithConfiguredState(EAedCommandParameters configuredState) => WithCommand(EAedCommandIds.SetConfiguredState, configuredState);
    public IAedBroadcastPayloadBuilder WithPadsOverride(EAedCommandParameters padsOverride) => WithCommand(EAedCommandIds.SetPadsOverride, padsOverride);
    public IAedBroadcastPayloadBuilder WithCprPauseDuration(EAedCommandParameters cprPauseDuration) => WithCommand(EAedCommandIds.SetCprPauseDuration, cprPauseDuration);
    public IAedBroadcastPayloadBuilder WithSessionControl(EAedCommandParameters sessionControl) => WithCommand(EAedCommandIds.SessionControl, sessionControl);
    public IAedBroadcastPayloadBuilder WithBatteryType(EAedCommandParameters batteryType) => WithCommand(EAedCommandIds.SetBatteryType, batteryType);
    public IAedBroadcastPayloadBuilder WithOperationalMode(EAedCommandParameters operationalMode) => WithCommand(EAedCommandIds.SelectOperationalMode, operationalMode);
    public IAedBroadcastPayloadBuilder WithAudioVolume(uint audioVolume) => WithCommand(EAedCommandIds.SetAudioVolume, audioVolume);
    /// <summary>
    /// Pair and unpair share the PairOrUnpair command ID and differ only in the parameter value.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithPairCommand() => WithCommand(EAedCommandIds.PairOrUnpair, EAedCommandParameters.Pair);
    public IAedBroadcastPayloadBuilder WithUnpairCommand() => WithCommand(EAedCommandIds.PairOrUnpair, EAedCommandParameters.Unpair);

    /// <summary>
    /// Enum parameters are passed on as their underlying number cast to uint, so validation sees
    /// the same value the raw overload would.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithCommand(EAedCommandIds commandId, EAedCommandParameters commandParameterValue) => WithCommand(commandId, (uint)commandParameterValue);

    public IAedBroadcastPayloadBuilder WithCommand(EAedCommandIds commandId, uint commandParameterValue)
    {
        // The command travels with the copied options, so calling any command method on a builder
        // that already carries one throws, even through a different convenience method.
        if (_options.CommandId != EAedCommandIds.None) // cannot set multiple commands
        {
            throw new InvalidOperationException("Setting multiple commands in a single builder isn't supported");
        }

        // Validation returns null for an accepted value and an error message otherwise; some
        // checks read the IDs already stored, so targeting methods must be called before the
        // command for those checks to see them.
        var invalidCommandErrormessage = ValidateCommandParameters(
            commandId: commandId,
            commandParameterValue: commandParameterValue
        );

        if (!string.IsNullOrWhiteSpace(invalidCommandErrormessage))
        {
            throw new ArgumentException(paramName: nameof(commandParameterValue), message: invalidCommandErrormessage);
        }

        return WithRawCommand(commandId, commandParameterValue);
    }

    /// <summary>
    /// Skips both the single-command check and parameter validation, so it can overwrite an
    /// existing command or store any value.
    /// </summary>
    public IAedBroadcastPayloadBuilder WithRawCommand(EAedCommandIds commandId, uint commandParameterValue)
    {
        Options otherOptions = _options;
        otherOptions.CommandId = commandId;
        otherOptions.CommandParameterValue = commandParameterValue;
        return new AedBroadcastPayloadBuilder(otherOptions);
    }

    #endregion

    #region build

    /// <summary>
    /// Only path that checks the options; ToString calls BuildImpl directly and so also works on
    /// incomplete builders.
    /// </summary>
    public Guid Build()
    {
        if (_options.ClientType == EClientTypes.None)
        {
            throw new InvalidOperationException("Cannot build with ClientType set to 'None'");
        }

        // Zero is treated as "not set" for both IDs, so 0 can never be encoded as a real central
        // or peripheral ID.
        if (_options.AedCentralId == 0)
        {
            throw new InvalidOperationException("Cannot build with CentralId set to 'None'");
        }

        if (_options.AedPeripheralId == 0)
        {
            throw new InvalidOperationException("Cannot build with PeripheralId set to 'None'");
        }

        return BuildImpl();
    }

    /// <summary>
    /// Field order in the string is prefix, parameter (8 hex digits), command ID (4), central ID
    /// (4), peripheral ID (4), client type (2).
    /// </summary>
    private Guid BuildImpl()
    {
        var commandIdHexString = ((ushort)_options.CommandId).ToString("X4");
        var clientTypeHexString = ((byte)_options.ClientType).ToString("X2");

        var aedCentralIdHexString = _options.AedCentralId.ToString("X4");
        var aedPeripheralIdHexString = _options.AedPeripheralId.ToString("X4");

        var commandParametersHexString = FormulateCommandParameterString(_options.CommandId, _options.CommandParameterValue);

        // 10 + 8 + 4 + 4 + 4 + 2 = 32 hex digits, the undashed form Guid.TryParse accepts; for
        // example central 0x0001, peripheral 0xABCD and client 0x02 end the string in
        // "0001abcd02".
        var guidAsString = ("9c3c1ee208" + commandParametersHexString + commandIdHexString + aedCentralIdHexString + aedPeripheralIdHexString + clientTypeHexString).ToLowerInvariant();
        var isParseSuccess = Guid.TryParse(guidAsString, out var guid);
        if (!isParseSuccess)
        {
            throw new InvalidOperationException("Cannot build Guid with given setup - this is definitely a bug");
        }

        return guid;
    }

    /// <summary>
    /// Dispatches on the command ID; an unlisted ID, including None, yields an error message, so
    /// WithCommand throws.
    /// </summary>
    private string ValidateCommandParameters(EAedCommandIds commandId, uint commandParameterValue)
    {
        switch (commandId)
        {
            case EAedCommandIds.None:
                return $"No command specified (command-id={commandId})";
            
            // Accepts the rename only when neither the central nor the peripheral ID currently
            // equals ushort.MaxValue; IDs changed after the command is stored are not rechecked.
            case EAedCommandIds.SetDeviceName: //rename-Command yields an error if the target is more than one device.
                if (_options.AedCentralId != ushort.MaxValue && _options.AedPeripheralId != ushort.MaxValue)
                {
                    return null;
                }
        
                return "The Rename-Command can only target a single specific AED device at a time - it cannot be broadcasted";
        
            
            case EAedCommandIds.SelectScenario:
                // Scenario indices start at 1; 0 is rejected.
                if (commandParameterValue > 0)
                {
                    return null;
                }
                
                return "The Rename-Command can only target a single specific device at a time - it cannot be broadcasted";

            
            case EAedCommandIds.SetAudioVolume:
                // Both bounds are inclusive; since the parameter is unsigned, only values above
                // 100 are rejected.
                if (commandParameterValue is >= AudioVolumeMin and <= AudioVolumeMax)
                {
                    return null;
                }
                
                return $"Audio-Volume value '{commandParameterValue}' is invalid - must be between [{AudioVolumeMin}, {AudioVolumeMax}]";
            
            case EAedCommandIds.SyncSessionTime:
                if (commandParameterValue >= 0)
                {
                    return null;
                }
                
                return $"Sync-Session-Time value '{commandParameterValue}' is invalid - value cannot be less than zero";
            
            case EAedCommandIds.PairOrUnpair:
                // The raw number is cast to the enum and compared by value; any number that
                // matches neither Pair nor Unpair fails.
                var commandParameters = (EAedCommandParameters)commandParameterValue;
                var isPairOrUnpair = commandParameters is EAedCommandParameters.Pair or EAedCommandParameters.Unpair;
                return isPairOrUnpair ? null : $"Expected value to be either 'Pair' or 'Unpair' but it's instead set to '{commandParameterValue}'";
            
            case EAedCommandIds.SelectAudioLanguage:
                // Accepts only the listed enum members; numbers between or beyond them fall to the
                // discard arm and are rejected.
                var isKnownLanguage = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.None or
                        EAedCommandParameters.Pair or
                        EAedCommandParameters.Unpair or
                        EAedCommandParameters.AudioLanguageNetherlands or
                        EAedCommandParameters.AudioLanguageJapanese or
                        EAedCommandParameters.AudioLanguageFrench or
                        EAedCommandParameters.AudioLanguageFinnish or
                        EAedCommandParameters.AudioLanguageItalian or
                        EAedCommandParameters.AudioLanguageGerman or
                        EAedCommandParameters.AudioLanguageDanish or
                        EAedCommandParameters.AudioLanguagePortuguesePortugal or
                        EAedCommandParameters.AudioLanguageKorean or
                        EAedCommandParameters.AudioLanguageSpanish or
                        EAedCommandParameters.AudioLanguagePolish or
                        EAedCommandParameters.AudioLanguageChineseSimplified or
                        EAedCommandParameters.AudioLanguagePortugueseBrazil or
                        EAedCommandParameters.AudioLanguageTest => true,
                    _ => false
                };

                return isKnownLanguage ? null : $"Invalid Audio-Language '{commandParameterValue}'" ;
            
            case EAedCommandIds.SetPatientAge:
                var isKnownPatientAge = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.Adult or EAedCommandParameters.Child => true,
                    _ => false
                };

                return isKnownPatientAge ? null : $"Invalid Patient-Age '{commandParameterValue}'";
            
            case EAedCommandIds.SetMetronomeDuringCpr:
                var isKnownMetronome = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.Off or EAedCommandParameters.On => true,
                    _ => false
                };

                return isKnownMetronome ? null : $"Invalid Metronome-During-CPR value '{commandParameterValue}'";

            // Uses the same Off/On values as the metronome check.
            case EAedCommandIds.SetConfiguredState:
                var isKnownConfiguredState = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.Off or EAedCommandParameters.On => true,
                    _ => false
                };
                
                return isKnownConfiguredState ? null : $"Invalid Configured-State '{commandParameterValue}'";
            
            // Unlike SetPatientAge, None is also accepted here.
            case EAedCommandIds.SetPadsOverride:
                var isKnownPadsOverride = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.Adult or EAedCommandParameters.Child or EAedCommandParameters.None => true,
                    _ => false
                };
                
                return isKnownPadsOverride ? null : $"Invalid Pads-Override value '{commandParameterValue}'";

            case EAedCommandIds.SetCprPauseDuration:
                var isKnownPauseDuration = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.CprPauseDuration15Sec or EAedCommandParameters.CprPauseDuration30Sec => true,
                    _ => false
                };
                return isKnownPauseDuration ? null : $"Invalid CPR-Pause-Duration '{commandParameterValue}'";

            case EAedCommandIds.SessionControl:
                var isKnownSessionControl = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.Stop or EAedCommandParameters.Pause or EAedCommandParameters.Resume or EAedCommandParameters.SyncTime => true,
                    _ => false
                };
                
                return isKnownSessionControl ? null : $"Invalid Session-Control value '{commandParameterValue}'";

            case EAedCommandIds.SetBatteryType:
                var isKnownBatteryType = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.LithiumIron or EAedCommandParameters.LithiumManganese => true,
                    _ => false
                };

                return isKnownBatteryType ? null : $"Invalid Battery-Type '{commandParameterValue}'";

            case EAedCommandIds.SelectOperationalMode:
                var isKnownOperationalMode = (EAedCommandParameters)commandParameterValue switch
                {
                    EAedCommandParameters.DeliveryConfirmation or EAedCommandParameters.FactoryReset => true,
                    _ => false
                };
                
                return isKnownOperationalMode ? null : $"Invalid Operational-Mode '{commandParameterValue}'";

            default:
                return $"Unknown command '{commandId}'";
        }
    }

    #endregion

    /// <summary>
    /// Renders each encoded field by name and in hex, then appends the Guid from BuildImpl, which
    /// skips Build's zero checks.
    /// </summary>
    public override string ToString()
    {
        var commandIdHexString = ((ushort)_options.CommandId).ToString("X4");
        var clientTypeHexString = ((byte)_options.ClientType).ToString("X2");

        var aedCentralIdHexString = _options.AedCentralId.ToString("X4");
        var aedPeripheralIdHexString = _options.AedPeripheralId.ToString("X4");

        var commandParametersHexString = FormulateCommandParameterString(_options.CommandId, _options.CommandParameterValue);

        return string.Format("CommandId={0} ({1})\n", _options.CommandId, commandIdHexString) +
            string.Format("ClientType={0} ({1})\n", _options.ClientType, clientTypeHexString) +
            $"AEDCentralIdHexString={aedCentralIdHexString}\n" +
            $"AEDPeripheralIdHexString={aedPeripheralIdHexString}\n" +
            $"CommandParametersHexString={commandParametersHexString}\n" +
            $"Guid={BuildImpl()}";
    }

    #region utils

    /// <summary>
    /// Produces the 8-hex-digit parameter field; for most commands it is the value in hex, so 100
    /// gives "00000064".
    /// </summary>
    private static string FormulateCommandParameterString(EAedCommandIds commandId, uint commandParameterValue)
    {
        if (commandId != EAedCommandIds.SetDeviceName)
        {
            return commandParameterValue.ToString("X8");
        }

        // For SetDeviceName the value is written in decimal with at least two digits, and the
        // character codes of the second and first digits, in that order, become two hex bytes
        // after "0000": 42 gives "42", then '2' (0x32) and '4' (0x34), giving "00003234"; 7 gives
        // "07" and "00003730". Only the first two characters are used, so 123 encodes like 12.
        var value = commandParameterValue.ToString("D2");
        return string.Format("0000{0:X2}{1:X2}", (int)value[1], (int)value[0]);
    }

    #endregion

    /// <summary>
    /// Mutable properties are workable here because the struct is copied on each assignment, so
    /// builders never share one instance.
    /// </summary>
    private record struct Options
    {
        internal EClientTypes ClientType { get; set; }
        internal ushort AedPeripheralId { get; set; }
        internal ushort AedCentralId { get; set; }
        internal EAedCommandIds CommandId { get; set; }
        internal uint CommandParameterValue { get; set; }
    }
}
