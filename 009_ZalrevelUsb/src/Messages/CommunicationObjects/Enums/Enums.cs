using System;

namespace Zalrevel.Usb.Messages.CommunicationObjects.Enums
{
    // One byte on the wire each, except WaveTypeFlags (two bytes, little-endian).

    public enum DeviceState : byte
    {
        Off = 0x00,
        INIT = 0x01,
        IDLE = 0x02,
        OPER = 0x03,
        CONFIG = 0x04,
        ERROR = 0x05,
        SHUTDOWN = 0x06,
        STANDALONE = 0x07,
        /// <summary>
        /// 0xFF lies outside the 0x00 to 0x07 range of the named states.
        /// </summary>
        UNKNOWN = 0xFF,
    }

    /// <summary>
    /// Read is 0 in all three command enums, so a zero byte always means read.
    /// </summary>
    public enum CommandTypeReadOrModify : byte
    {
        Read = 0,
        Modify = 1,
    }

    public enum CommandTypeReadOrClear : byte
    {
        Read = 0,
        Clear = 1,
    }

    public enum CommandTypeReadOrModifyGuideline : byte
    {
        Read = 0,
        Modify = 1,
        ReadDefault = 2,
        ReadById = 3,
    }

    public enum CommandRejectedCause : byte
    {
        /// <summary>
        /// The only named cause; other values still arrive as unnamed numbers.
        /// </summary>
        DataLinkLayerErrorDetected = 1,
    }

    /// <summary>The wave types; each number is the bit of the wave in WaveTypeFlags.</summary>
    public enum WaveType : byte
    {
        /// <summary>
        /// Bit 2 and bit 9 have no wave, so numbers skip to keep each value equal to its bit, e.g.
        /// RelativeDepthWave 3 is 1 &lt;&lt; 3 = 8.
        /// </summary>
        AbsoluteDepthWave = 0,
        VentWave = 1,
        RelativeDepthWave = 3,
        UtilWave = 4,
        ShearForceLeftWave = 5,
        ShearForceRightWave = 6,
        ShearForceTopWave = 7,
        AirwayObstructWave = 8,
    }

    /// <summary>The hand position wave (bit 10) is sent but has no wave info and is left out of "all waves".</summary>
    [Flags]
    public enum WaveTypeFlags : ushort
    {
        /// <summary>
        /// Highest bit used is 10, so the mask fits the two-byte ushort.
        /// </summary>
        AbsoluteDepthWave = 1 << 0,
        VentWave = 1 << 1,
        RelativeDepthWave = 1 << 3,
        UtilWave = 1 << 4,
        ShearForceLeftWave = 1 << 5,
        ShearForceRightWave = 1 << 6,
        ShearForceTopWave = 1 << 7,
        AirwayObstructWave = 1 << 8,
        /// <summary>
        /// No WaveType member matches bit 10, so a WaveType cannot be turned into this flag.
        /// </summary>
        HandPositionWave = 1 << 10,
    }

    public enum WaveSamplingUnit : byte
    {
        MilliMeter,
        MilliLitre,
        Gram,
        Pascal,
    }

    public enum CprProtocol : byte
    {
        /// <summary>
        /// A C# name cannot begin with a digit, hence the leading underscore.
        /// </summary>
        _30_2,
        HandOnly,
        Prerecorded,
        VentilationsOnly,
        TwoRescuer,
        NormalCPR,
        CPRTwoRescuers2015,
        HPCPR,
        CCLSCPR,
        VentilationSimulation,
        Custom,
    }

    public enum InstructorMode : byte
    {
        InstructorMode,
        LearnerMode,
        Auto,
        CompressionTrainer,
    }

    public enum TrainingMode : byte
    {
        NormalModeFixedTime,
        NormalModeInfiniteTime,
        BlindModeFixedTime,
        BlindModeInfiniteTime,
    }

    public enum SessionCommand : byte
    {
        /// <summary>
        /// Numbering starts at 1; 0 names no command.
        /// </summary>
        Start = 1,
        AbortAndDiscardSession = 2,
    }

    public enum SessionStatsType : byte
    {
        GuidelineIndependentBasic,
        GuidelineDependentBasic,
        GuidelineDependentScores,
    }

    public enum LifetimeItemType : byte
    {
        /// <summary>
        /// Numbering starts at 1, so 0 names no item.
        /// </summary>
        NumComps = 1,
        NumVents,
        RunTimeStatistics,
        SkillGuideStatistics,
        RechargeableBatteryStatistics,
        DisposableBatteryStatistics,
        /// <summary>
        /// Errors restart at 0x10, so ManikinError10 is 0x19 and 0x07 to 0x0F name nothing.
        /// </summary>
        ManikinError1 = 0x10,
        ManikinError2,
        ManikinError3,
        ManikinError4,
        ManikinError5,
        ManikinError6,
        ManikinError7,
        ManikinError8,
        ManikinError9,
        ManikinError10,
    }

    public enum FeedbackWindowState : byte
    {
        Off,
        On,
    }

    public enum GuidelinesCompressionTooDeepSetting : byte
    {
        Off,
        Fail,
    }

    public enum GuidelinesPreVentUsage : byte
    {
        Off,
        Auto,
    }

    /// <summary>Bit 0 (no name) marks a detected compression.</summary>
    [Flags]
    public enum CompressionDetectedStatusFlag : byte
    {
        /// <summary>
        /// Bit 0x01 has no name, so test these bits with masks, not equality.
        /// </summary>
        IncompleteRelease = 0x02,
        OverTop = 0x04,
    }

    public enum CprFeedbackLevel2 : byte
    {
        CompressionRate,
        CompressionTooShallow,
        IncompleteRecoil,
    }

    // Values come from the device as numbers; no caller names one.
    public enum AedRemoteControlButtons : byte { }
    public enum BlsDefaultSettings : byte { }
    public enum DebugCommand : byte { }
    public enum EcgRhythm : byte { }
    public enum ExternalPowerAuthorizationState : byte { }
    public enum GuidelinesDepthFeedbackSetting : byte { }
    public enum HandPositionWave : byte { }
    public enum HeadTiltState : byte { }
    public enum ManikinStiffness : byte { }
    public enum MfgTestStatusParameter : byte { }
    public enum MovingAverageMode : byte { }
    public enum PostExecutionInfo : byte { }
    public enum SensorType : byte { }
    public enum SessionCommandExecutionResult : byte { }
    public enum SessionCommandSessionState : byte { }
    public enum ShutdownType : byte { }
    public enum WiFiConfigurationState : byte { }
    public enum WiFiReservedState : byte { }
    public enum WifiAuthentication : byte { }
    public enum WlanType : byte { }
}
