using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalrevel.Ble.CharacteristicAccess;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.Ble.ServiceDefinitions.DeviceLifeTimeData;
using Zalrevel.Ble.ServiceDefinitions.Guideline;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.Ble.ServiceDefinitions.Ventilation;

namespace Zalrevel.Ble.ServiceDefinitions
{
    /// <summary>
    /// Okay is an alias of Correct. Both are 0, so ToString of 0 may give either name.
    /// </summary>
    public enum HandPosition : byte { Correct = 0, Okay = Correct, Incorrect = 1 }

    public enum FeedbackType : byte { CompressionComplete = 0, HandsOff = 1, HandsReleased = 2, HandsTooDeep = 3, IncorrectHandPosition = 4 }

    /// <summary>
    /// Aha and Erc are aliases of AHA and ERC. Converting one of these values to text may give
    /// either spelling.
    /// </summary>
    public enum GuidelinesOrganisation : byte { AHA = 0, Aha = AHA, ERC = 1, Erc = ERC, Ema = 2, Srfac = 3 }

    public enum CprProtocolEnum : byte
    {
        NormalCPR = 0,
        AHA = 1,
        CPRTwoRescuers2015 = 2,
        UniversalAdult = 3,
        Aha2015ForAeds = 4,
        AhaNoRapidShocksForAeds = 5,
        HPCPR = 6,
        CCLSCPR = 7,
        Choking = 8,
        VentilationSimulation = 9,
        FocSample = 10,
        Custom = 11,
    }

    /// <summary>
    /// The byte value is written as-is as the first byte of the VirtualCprControl payload.
    /// </summary>
    public enum VirtualCprControlEnum : byte { Stop = 0, SetAutoMode = 1 }

    public enum CanModuleNodeId : byte { MainApplication = 1 }

    public enum CanModuleApplicationId : byte { None = 0 }

    public enum CanModuleCanLibId : byte { None = 0 }

    public enum FirmwareLevel : byte { Application = 0, CanLibrary = 1 }

    /// <summary>Service and characteristic ids: Bluetooth SIG ones on the base UUID, the maker's as 5a1eSSCC-1d2c-4f5b-8e3a-6b7c8d9e0f10.</summary>
    internal static class Ids
    {
        /// <summary>
        /// Four lowercase hex digits, zero padded. 0x2A19 gives
        /// 00002a19-0000-1000-8000-00805f9b34fb.
        /// </summary>
        public static Guid Standard(ushort id) => Guid.Parse($"0000{id:x4}-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// 0x0101 gives 5a1e0101-1d2c-4f5b-8e3a-6b7c8d9e0f10.
        /// </summary>
        public static Guid Custom(ushort id) => Guid.Parse($"5a1e{id:x4}-1d2c-4f5b-8e3a-6b7c8d9e0f10");

        /// <summary>
        /// Each id is classified on its own. Below 0x1000 it is the maker's (0x0100 goes to
        /// Custom); from 0x1000 up it is Bluetooth SIG (0x180A goes to Standard).
        /// </summary>
        public static CharacteristicAccessService<T> Of<T>(string service, ushort serviceId, string characteristic, ushort characteristicId)
            => new CharacteristicAccessService<T>(service, serviceId < 0x1000 ? Custom(serviceId) : Standard(serviceId), characteristic,
                characteristicId < 0x1000 ? Custom(characteristicId) : Standard(characteristicId));
    }

    public static class DeviceInformationServiceDefinition
    {
        /// <summary>
        /// All ids here are 0x1000 or above, so they get the Bluetooth base UUID.
        /// </summary>
        public static CharacteristicAccessService<string> SerialNumber { get; } = Ids.Of<string>("DeviceInformation", 0x180A, nameof(SerialNumber), 0x2A25);
        public static CharacteristicAccessService<string> FirmwareRevision { get; } = Ids.Of<string>("DeviceInformation", 0x180A, nameof(FirmwareRevision), 0x2A26);
        public static CharacteristicAccessService<string> SoftwareRevision { get; } = Ids.Of<string>("DeviceInformation", 0x180A, nameof(SoftwareRevision), 0x2A28);
    }

    public static class BatteryServiceDefinition
    {
        public static CharacteristicAccessService<byte> BatteryLevel { get; } = Ids.Of<byte>("Battery", 0x180F, nameof(BatteryLevel), 0x2A19);
    }

    public static class CompressionServiceDefinition
    {
        private const string Name = "Compression";
        public static CharacteristicAccessService<CompressionWave> CompressionWave { get; } = Ids.Of<CompressionWave>(Name, 0x0100, nameof(CompressionWave), 0x0101);
        public static CharacteristicAccessService<CompressionCompleteEvent> CompressionCompleteEvent { get; } = Ids.Of<CompressionCompleteEvent>(Name, 0x0100, nameof(CompressionCompleteEvent), 0x0102);
        public static CharacteristicAccessService<ushort> CompressionInactivityTime { get; } = Ids.Of<ushort>(Name, 0x0100, nameof(CompressionInactivityTime), 0x0103);
        public static CharacteristicAccessService<uint> CompressionInactivityStartEvent { get; } = Ids.Of<uint>(Name, 0x0100, nameof(CompressionInactivityStartEvent), 0x0104);
    }

    public static class VentilationServiceDefinition
    {
        private const string Name = "Ventilation";
        public static CharacteristicAccessService<VentilationWave> VentilationWave { get; } = Ids.Of<VentilationWave>(Name, 0x0200, nameof(VentilationWave), 0x0201);
        public static CharacteristicAccessService<VentilationCompleteEvent> VentilationCompleteEvent { get; } = Ids.Of<VentilationCompleteEvent>(Name, 0x0200, nameof(VentilationCompleteEvent), 0x0202);
        /// <summary>
        /// Same payload types as 0x0201 and 0x0202; the OneMl pair differs here only in its ids.
        /// </summary>
        public static CharacteristicAccessService<VentilationWave> VentilationWaveOneMl { get; } = Ids.Of<VentilationWave>(Name, 0x0200, nameof(VentilationWaveOneMl), 0x0203);
        public static CharacteristicAccessService<VentilationCompleteEvent> VentilationCompleteEventOneMl { get; } = Ids.Of<VentilationCompleteEvent>(Name, 0x0200, nameof(VentilationCompleteEventOneMl), 0x0204);
    }

    public static class FeedbackServiceDefinition
    {
        public static CharacteristicAccessService<Feedback.Feedback> Feedback { get; } = Ids.Of<Feedback.Feedback>("Feedback", 0x0300, nameof(Feedback), 0x0301);
    }

    public static class SessionServiceDefinition
    {
        private const string Name = "Session";
        public static CharacteristicAccessService<SessionControl> SessionControl { get; } = Ids.Of<SessionControl>(Name, 0x0400, nameof(SessionControl), 0x0401);
        public static CharacteristicAccessService<CprProtocolEnum> CprProtocol { get; } = Ids.Of<CprProtocolEnum>(Name, 0x0400, nameof(CprProtocol), 0x0402);
        public static CharacteristicAccessService<Scoring> Scoring { get; } = Ids.Of<Scoring>(Name, 0x0400, nameof(Scoring), 0x0403);
        public static CharacteristicAccessService<AdditionalScoring> AdditionalScoring { get; } = Ids.Of<AdditionalScoring>(Name, 0x0400, nameof(AdditionalScoring), 0x0404);
        public static CharacteristicAccessService<MovingAverageScoringModeCommand> MovingAverageScoring { get; } = Ids.Of<MovingAverageScoringModeCommand>(Name, 0x0400, nameof(MovingAverageScoring), 0x0405);
        public static CharacteristicAccessService<EpisodeDuration> EpisodeDuration { get; } = Ids.Of<EpisodeDuration>(Name, 0x0400, nameof(EpisodeDuration), 0x0406);
        public static CharacteristicAccessService<GeneralCompressionStatistics> GeneralCompressionStatistics { get; } = Ids.Of<GeneralCompressionStatistics>(Name, 0x0400, nameof(GeneralCompressionStatistics), 0x0407);
        public static CharacteristicAccessService<CompressionDepthStatistics> CompressionDepthStatistics { get; } = Ids.Of<CompressionDepthStatistics>(Name, 0x0400, nameof(CompressionDepthStatistics), 0x0408);
        public static CharacteristicAccessService<CompressionRateStatistics> CompressionRateStatistics { get; } = Ids.Of<CompressionRateStatistics>(Name, 0x0400, nameof(CompressionRateStatistics), 0x0409);
        /// <summary>Percentage of compressions with a correct hand position.</summary>
        public static CharacteristicAccessService<byte> HandPositionStatistics { get; } = Ids.Of<byte>(Name, 0x0400, nameof(HandPositionStatistics), 0x040A);
        public static CharacteristicAccessService<GeneralVentilationStatistics> GeneralVentilationStatistics { get; } = Ids.Of<GeneralVentilationStatistics>(Name, 0x0400, nameof(GeneralVentilationStatistics), 0x040B);
        public static CharacteristicAccessService<VentilationVolumeStatistics> VentilationVolumeStatistics { get; } = Ids.Of<VentilationVolumeStatistics>(Name, 0x0400, nameof(VentilationVolumeStatistics), 0x040C);
        public static CharacteristicAccessService<VentilationRateStatistics> VentilationRateStatistics { get; } = Ids.Of<VentilationRateStatistics>(Name, 0x0400, nameof(VentilationRateStatistics), 0x040D);
        /// <summary>Number of ventilations given before the first compressions.</summary>
        public static CharacteristicAccessService<byte> PreVentilationStatistics { get; } = Ids.Of<byte>(Name, 0x0400, nameof(PreVentilationStatistics), 0x040E);
        public static CharacteristicAccessService<bool> CprInactivityConfiguration { get; } = Ids.Of<bool>(Name, 0x0400, nameof(CprInactivityConfiguration), 0x040F);
    }

    public static class GuidelinesServiceDefinition
    {
        private const string Name = "Guidelines";
        public static CharacteristicAccessService<byte> Status { get; } = Ids.Of<byte>(Name, 0x0500, nameof(Status), 0x0501);
        public static CharacteristicAccessService<int> Activation { get; } = Ids.Of<int>(Name, 0x0500, nameof(Activation), 0x0502);
        public static CharacteristicAccessService<CompressionCountGuideline> CompressionCount { get; } = Ids.Of<CompressionCountGuideline>(Name, 0x0500, nameof(CompressionCount), 0x0503);
        public static CharacteristicAccessService<CompressionDepthGuideline> CompressionDepth { get; } = Ids.Of<CompressionDepthGuideline>(Name, 0x0500, nameof(CompressionDepth), 0x0504);
        public static CharacteristicAccessService<CompressionDetectionGuideline> CompressionDetection { get; } = Ids.Of<CompressionDetectionGuideline>(Name, 0x0500, nameof(CompressionDetection), 0x0505);
        public static CharacteristicAccessService<CompressionRateGuideline> CompressionRate { get; } = Ids.Of<CompressionRateGuideline>(Name, 0x0500, nameof(CompressionRate), 0x0506);
        public static CharacteristicAccessService<CompressionReleaseGuideline> CompressionRelease { get; } = Ids.Of<CompressionReleaseGuideline>(Name, 0x0500, nameof(CompressionRelease), 0x0507);
        public static CharacteristicAccessService<CompressionInactivityGuideline> CompressionInactivity { get; } = Ids.Of<CompressionInactivityGuideline>(Name, 0x0500, nameof(CompressionInactivity), 0x0508);
        public static CharacteristicAccessService<VentilationRateGuideline> VentilationRate { get; } = Ids.Of<VentilationRateGuideline>(Name, 0x0500, nameof(VentilationRate), 0x0509);
        public static CharacteristicAccessService<VentilationInflationTimeGuideline> VentilationInflationTime { get; } = Ids.Of<VentilationInflationTimeGuideline>(Name, 0x0500, nameof(VentilationInflationTime), 0x050A);
        public static CharacteristicAccessService<VentilationVolumeGuideline> VentilationVolume { get; } = Ids.Of<VentilationVolumeGuideline>(Name, 0x0500, nameof(VentilationVolume), 0x050B);
        public static CharacteristicAccessService<VentilationCountGuideline> VentilationCount { get; } = Ids.Of<VentilationCountGuideline>(Name, 0x0500, nameof(VentilationCount), 0x050C);
        public static CharacteristicAccessService<PreVentilationGuideline> PreVentilationGuideline { get; } = Ids.Of<PreVentilationGuideline>(Name, 0x0500, nameof(PreVentilationGuideline), 0x050D);
        public static CharacteristicAccessService<BlsDefaultSettings> BlsDefaultSettings { get; } = Ids.Of<BlsDefaultSettings>(Name, 0x0500, nameof(BlsDefaultSettings), 0x050E);
        public static CharacteristicAccessService<BlsClientOverrideSettings> BlsClientOverrideSettings { get; } = Ids.Of<BlsClientOverrideSettings>(Name, 0x0500, nameof(BlsClientOverrideSettings), 0x050F);
        public static CharacteristicAccessService<GuidelinesDescription> Description { get; } = Ids.Of<GuidelinesDescription>(Name, 0x0500, nameof(Description), 0x0510);
        /// <summary>Smallest volume (ml) counted as a ventilation.</summary>
        public static CharacteristicAccessService<ushort> VentilationDetection { get; } = Ids.Of<ushort>(Name, 0x0500, nameof(VentilationDetection), 0x0511);
        /// <summary>The official guidelines the device keeps, each with its own limits.</summary>
        public static CharacteristicAccessService<List<StoredGuideline>> OfficialGuidelines { get; } = Ids.Of<List<StoredGuideline>>(Name, 0x0500, nameof(OfficialGuidelines), 0x0512);
    }

    public static class DeviceLifeTimeDataServiceDefinition
    {
        private const string Name = "DeviceLifeTimeData";
        public static CharacteristicAccessService<CprStatistics> CprStatistics { get; } = Ids.Of<CprStatistics>(Name, 0x0600, nameof(CprStatistics), 0x0601);
        public static CharacteristicAccessService<DisposableBatteryStatistics> DisposableBatteryStatistics { get; } = Ids.Of<DisposableBatteryStatistics>(Name, 0x0600, nameof(DisposableBatteryStatistics), 0x0602);
        public static CharacteristicAccessService<RunTimeStatistics> RunTimeStatistics { get; } = Ids.Of<RunTimeStatistics>(Name, 0x0600, nameof(RunTimeStatistics), 0x0603);
        public static CharacteristicAccessService<SkillGuideStatistics> SkillGuideStatistics { get; } = Ids.Of<SkillGuideStatistics>(Name, 0x0600, nameof(SkillGuideStatistics), 0x0604);
    }

    public static class AedLinkServiceDefinition
    {
        /// <summary>
        /// The same UUID that Ids.Of builds for the service of the characteristics below.
        /// </summary>
        public static Guid Id { get; } = Ids.Custom(0x0700);
        public static CharacteristicAccessService<byte> AedEvent { get; } = Ids.Of<byte>("AedLink", 0x0700, nameof(AedEvent), 0x0701);
        public static CharacteristicAccessService<AedLink.AedEcgRhythm> EcgRhythm { get; } = Ids.Of<AedLink.AedEcgRhythm>("AedLink", 0x0700, nameof(EcgRhythm), 0x0702);
    }

    public static class VirtualCprServiceDefinition
    {
        public static VirtualCprControlAccess VirtualCprControl { get; } = new VirtualCprControlAccess();

        public class VirtualCprControlAccess : CharacteristicAccessService<byte[]>
        {
            /// <summary>
            /// Built directly rather than through Ids.Of, so both ids are always custom whatever
            /// their value.
            /// </summary>
            internal VirtualCprControlAccess() : base("VirtualCpr", Ids.Custom(0x0800), nameof(VirtualCprControl), Ids.Custom(0x0801))
            {
            }

            /// <summary>Command, on/off flag and two 16-bit command parameters.</summary>
            public Task<bool> TryWriteAsync(Device device, VirtualCprControlEnum command, bool enable, int parameter1, int parameter2)
                => TryWriteAsync(device, new[] { (byte)command, (byte)(enable ? 1 : 0), (byte)parameter1, (byte)(parameter1 >> 8), (byte)parameter2, (byte)(parameter2 >> 8) });
        }
    }

    /// <summary>The device's own controls: authentication, DFU mode, name and firmware modules.</summary>
    internal static class ControlServiceDefinition
    {
        private const string Name = "Control";
        public static CharacteristicAccessService<byte> Authentication { get; } = Ids.Of<byte>(Name, 0x0900, nameof(Authentication), 0x0901);
        public static CharacteristicAccessService<byte[]> DfuMode { get; } = Ids.Of<byte[]>(Name, 0x0900, nameof(DfuMode), 0x0902);
        public static CharacteristicAccessService<string> DeviceName { get; } = Ids.Of<string>(Name, 0x0900, nameof(DeviceName), 0x0903);
        /// <summary>Five bytes per module: module type, then major, minor, build and revision.</summary>
        public static CharacteristicAccessService<byte[]> FirmwareModules { get; } = Ids.Of<byte[]>(Name, 0x0900, nameof(FirmwareModules), 0x0904);
    }

    /// <summary>A command sent to a CPR meter's command characteristic.</summary>
    public abstract class CprMeterCommand
    {
        protected CprMeterCommand(byte commandId) => CommandId = commandId;

        public byte CommandId { get; }

        /// <summary>
        /// Without an override, the payload is the single command id byte.
        /// </summary>
        public virtual byte[] ToBytes() => new[] { CommandId };
    }

    public class CprMeterCommandLogResetCdSeqBuf : CprMeterCommand
    {
        public CprMeterCommandLogResetCdSeqBuf() : base(0x21) { }
    }

    public class CprMeterCommandBootloaderNordic : CprMeterCommand
    {
        public CprMeterCommandBootloaderNordic() : base(0x42) { }
    }

    internal static class CprMeterServiceDefinition
    {
        public static CharacteristicAccessService<byte[]> Command { get; } = Ids.Of<byte[]>("CprMeter", 0x0A00, nameof(Command), 0x0A01);
    }
}
