using System.Collections.Generic;

namespace Zalrevel.Ble.Constants.Enums
{
    /// <summary>
    /// The device type a peripheral advertises (third byte of its manufacturer data). Some types
    /// carry a second spelling that the firmware catalogues use.
    /// </summary>
    public enum ZalrevelDeviceType : byte
    {
        /// <summary>
        /// The values are matched against the advertised byte, so members must not be renumbered.
        /// The gaps separate the families.
        /// </summary>
        Unknown = 0,
        LittleAnne = 1,
        /// <summary>
        /// ToString of an aliased value may return either spelling, while Enum.Parse accepts both.
        /// </summary>
        Little_Anne = LittleAnne,
        LittleAnneQcpr = 2,
        Little_Anne_QCPR = LittleAnneQcpr,
        LittleJunior = 3,
        Little_Junior_QCPR = LittleJunior,
        LittleBaby = 4,
        Little_Baby_QCPR = LittleBaby,
        LittleFirmwareV4 = 5,
        LittleJuniorFirmwareV4 = 6,
        LittleAnneAED = 7,
        ResusciAnneQcpr = 10,
        ResusciAnneSkillReporter = 11,
        ResusciAnneQcprCarbon = 12,
        ResusciAnneAED = 13,
        ResusciAnneOne = 14,
        ResusciBaby = 15,
        ResusciBabyQcpr = 16,
        ResusciJunior = 17,
        ResusciCPRTutor = 18,
        ResusciAnneSimulator = 19,
        SimJuniorBLE = 20,
        CprMeter2 = 30,
        AED = 40,
        Aed = AED,
        ShockLink = 41,
        TrueStandTsml = 50,
        BrayderHstAutomatic = 51,
    }

    public static class ZalrevelDeviceTypes
    {
        /// <summary>
        /// Device.Update tests LittleFamily before AedFamily, so a type placed in both would only
        /// get Little info. LittleAnneAED is kept out of this set so that it gets AED info.
        /// </summary>
        public static HashSet<ZalrevelDeviceType> LittleFamily { get; } = new HashSet<ZalrevelDeviceType>
        {
            ZalrevelDeviceType.LittleAnne, ZalrevelDeviceType.LittleAnneQcpr, ZalrevelDeviceType.LittleJunior, ZalrevelDeviceType.LittleBaby,
            ZalrevelDeviceType.LittleFirmwareV4, ZalrevelDeviceType.LittleJuniorFirmwareV4,
        };

        /// <summary>
        /// ResusciAnneAED belongs here and not to AedFamily, so Device.Update refreshes no
        /// advertised info for it.
        /// </summary>
        public static HashSet<ZalrevelDeviceType> ResusciFamily { get; } = new HashSet<ZalrevelDeviceType>
        {
            ZalrevelDeviceType.ResusciAnneQcpr, ZalrevelDeviceType.ResusciAnneSkillReporter, ZalrevelDeviceType.ResusciAnneQcprCarbon,
            ZalrevelDeviceType.ResusciAnneAED, ZalrevelDeviceType.ResusciAnneOne, ZalrevelDeviceType.ResusciBaby, ZalrevelDeviceType.ResusciBabyQcpr,
            ZalrevelDeviceType.ResusciJunior, ZalrevelDeviceType.ResusciCPRTutor, ZalrevelDeviceType.ResusciAnneSimulator, ZalrevelDeviceType.SimJuniorBLE,
        };

        public static HashSet<ZalrevelDeviceType> CprMeterFamily { get; } = new HashSet<ZalrevelDeviceType> { ZalrevelDeviceType.CprMeter2 };

        public static HashSet<ZalrevelDeviceType> AedFamily { get; } = new HashSet<ZalrevelDeviceType> { ZalrevelDeviceType.AED, ZalrevelDeviceType.LittleAnneAED };
    }

    public enum ZalrevelDeviceStatus : byte { Unknown = 0, Ok = 1, BatteryLow = 2, Error = 3 }

    /// <summary>The fourth byte of the manufacturer data: which packet layout follows.</summary>
    public enum ZalrevelManufacturerDataType : byte
    {
        Unknown = 0,
        LittleScoring = 1,
        LittleStatistics = 2,
        LittleDeviceInfo = 3,
        LittleSerialNumber = 4,
        AedExtendedResponse = 5,
    }

    public enum ZalrevelSessionState : byte { Idle = 0, Running = 1, Paused = 2, Finished = 3 }

    public enum AedScenarioState : byte { NotStarted = 0, Running = 1, Paused = 2, Ended = 3 }

    public enum ProfileCompatibilityMatrix : byte { NotSet = 0 }

    public enum BluetoothStatus { Success, UnknownError, OperationCancelled, AdapterOff, ConnectionFailed, ConnectionLost }

    public enum ConnectionState { Undefined, Connecting, Connected, Disconnecting }

    public enum FirmwareModuleType : byte
    {
        Unknown = 0,
        Application = 1,
        Ble = 2,
        BleApp = 3,
        Bootloader = 4,
        CanMain = 5,
        CanModule = 6,
        Main = 7,
        MainBoardApp = 8,
        SoftDevice = 9,
    }

    public enum FirmwarePackageType { New, MainControlBoard, OS_CORE, MODULE_RESUSCI_APP_BLE, MODULE_RESUSCI_APP_MAIN, CAN_APP }

    public enum FirmwareUpdateState { None, ForceUpdateAvailable, ForceUpdatable, PreparingForDfu, PostDfu }

    public enum Manufacturers { Unknown, Zalrevel }

    public enum ServicesExplorationBehavior { ExploreOnDemand, ExploreEverything }

    public enum SignalStrength { Unknown, Low, Medium, High }
}
