/*
 * Converts between the app's training, device and firmware enums and the matching enums of the
 * BLE, USB, analytics, hint and AED broadcast libraries, and between those enums and the localized
 * labels shown in the UI. Every method is a stateless switch or chain of comparisons, so they can
 * be called in any order. Several string-to-enum methods reverse a ToResources method by comparing
 * against the same Resources entries, so a label only maps back while Resources returns the same
 * text that produced it. Unmatched input is handled per method: some throw, some return an empty
 * string or null, others fall back to a fixed or caller-given value.
 */
using System;
using Zalrevel.Ble;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Events.Models.Enums;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Hints;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Localization;
using Xamarin.Forms;
using AnalyticCprProtocol = Zalrevel.Events.Models.Enums.CprProtocol;
using CprProtocol = Zalrevel.Usb.Messages.CommunicationObjects.Enums.CprProtocol;
using CprProtocolEnum = Zalrevel.Ble.ServiceDefinitions.CprProtocolEnum;
using DeviceType = Zalrevel.Events.Models.Enums.DeviceType;
using EAedCommandParameters = Zalrevel.Ble.Commands.Broadcaster.IAedBroadcastPayloadBuilder.EAedCommandParameters;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    /// <summary>
    /// Extension methods only; no fields or shared state, so each call depends solely on its
    /// arguments and on the Resources text.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gives the session length for a timed session type; for example, ThreeMinutes yields a
        /// TimeSpan of 00:03:00.
        /// </summary>
        public static TimeSpan GetTime(this SessionTimeType sessionTimeType)
        {
            switch (sessionTimeType)
            {
                case SessionTimeType.OneMinute: return TimeSpan.FromMinutes(1);
                case SessionTimeType.TwoMinutes: return TimeSpan.FromMinutes(2);
                case SessionTimeType.ThreeMinutes: return TimeSpan.FromMinutes(3);
                case SessionTimeType.FourMinutes: return TimeSpan.FromMinutes(4);
                case SessionTimeType.FiveMinutes: return TimeSpan.FromMinutes(5);
                case SessionTimeType.TenMinutes: return TimeSpan.FromMinutes(10);
                // Manual has no fixed length, so it maps to TimeSpan.Zero rather than throwing;
                // callers that need a real duration must check for Manual first.
                case SessionTimeType.Manual: return TimeSpan.Zero;
                // Any value without a case here throws, and ToResources inherits this because it
                // calls GetTime for every non-Manual value.
                default: throw new ArgumentOutOfRangeException(nameof(sessionTimeType));
            }
        }

        /// <summary>
        /// Produces the label for a session length: timed values are formatted from GetTime, and
        /// Manual uses its localized word.
        /// </summary>
        public static string ToResources(this SessionTimeType sessionTimeType)
        {
            // Manual is tested first so that zero is never formatted as a length. The mm\:ss
            // pattern turns TwoMinutes into "02:00" and TenMinutes into "10:00"; a length of an
            // hour or more would wrap, since no hour field is printed.
            return sessionTimeType != SessionTimeType.Manual ? sessionTimeType.GetTime().ToString(@"mm\:ss") : Resources.Manual;
        }

        /// <summary>
        /// Picks the BLE protocol value for a resuscitation protocol. The rescuer target only
        /// affects CPR and defaults to SingleRescuer when omitted.
        /// </summary>
        public static CprProtocolEnum ToBleCprProtocolEnum(this ResuscitationProtocolType protocolType, ChestCompressionTargetType chestCompressionTargetType = ChestCompressionTargetType.SingleRescuer)
        {
            switch (protocolType)
            {
                case ResuscitationProtocolType.HPCPR: return CprProtocolEnum.HPCPR;
                // For example, CPR with TwoRescuers yields CPRTwoRescuers2015, while CPR with
                // SingleRescuer or no second argument yields NormalCPR.
                case ResuscitationProtocolType.CPR: return chestCompressionTargetType == ChestCompressionTargetType.SingleRescuer ? CprProtocolEnum.NormalCPR : CprProtocolEnum.CPRTwoRescuers2015;
                case ResuscitationProtocolType.Compressions: return CprProtocolEnum.CCLSCPR;
                case ResuscitationProtocolType.Ventilations: return CprProtocolEnum.VentilationSimulation;
                case ResuscitationProtocolType.Choking: return CprProtocolEnum.Choking;
                // Any protocol value without a case falls back to HPCPR instead of throwing.
                default: return CprProtocolEnum.HPCPR;
            }
        }

        /// <summary>
        /// USB counterpart of ToBleCprProtocolEnum with the same CPR rescuer rule. Choking has no
        /// case here, so it reaches the default and yields HPCPR.
        /// </summary>
        public static CprProtocol ToUsbCprProtocolEnum(this ResuscitationProtocolType protocolType, ChestCompressionTargetType chestCompressionTargetType = ChestCompressionTargetType.SingleRescuer)
        {
            switch (protocolType)
            {
                case ResuscitationProtocolType.HPCPR: return CprProtocol.HPCPR;
                case ResuscitationProtocolType.CPR: return chestCompressionTargetType == ChestCompressionTargetType.SingleRescuer ? CprProtocol.NormalCPR : CprProtocol.CPRTwoRescuers2015;
                case ResuscitationProtocolType.Compressions: return CprProtocol.CCLSCPR;
                case ResuscitationProtocolType.Ventilations: return CprProtocol.VentilationSimulation;
                // Unlisted protocols fall back to HPCPR instead of throwing.
                default: return CprProtocol.HPCPR;
            }
        }

        /// <summary>
        /// Translates a BLE protocol value into the USB protocol value of the same name, one to one
        /// for the six listed values.
        /// </summary>
        public static CprProtocol ToCprProtocol(this CprProtocolEnum cprProtocolEnum)
        {
            switch (cprProtocolEnum)
            {
                case CprProtocolEnum.NormalCPR: return CprProtocol.NormalCPR;
                case CprProtocolEnum.CPRTwoRescuers2015: return CprProtocol.CPRTwoRescuers2015;
                case CprProtocolEnum.CCLSCPR: return CprProtocol.CCLSCPR;
                case CprProtocolEnum.VentilationSimulation: return CprProtocol.VentilationSimulation;
                case CprProtocolEnum.HPCPR: return CprProtocol.HPCPR;
                case CprProtocolEnum.Custom: return CprProtocol.Custom;
                // Any other BLE value, including the Choking value that ToBleCprProtocolEnum can
                // produce, throws with the value's name as the message.
                default: throw new ArgumentException($"{cprProtocolEnum}");
            }
        }

        /// <summary>
        /// Maps a resuscitation protocol to the analytics protocol value used for event reporting.
        /// </summary>
        public static AnalyticCprProtocol ToAnalyticCprProtocol(this ResuscitationProtocolType protocolEnum)
        {
            switch (protocolEnum)
            {
                // CPR always maps to NormalCPR here; unlike the BLE and USB mappings, this method
                // takes no rescuer target, so two-rescuer sessions are reported the same way.
                case ResuscitationProtocolType.CPR: return AnalyticCprProtocol.NormalCPR;
                case ResuscitationProtocolType.HPCPR: return AnalyticCprProtocol.HPCPR;
                case ResuscitationProtocolType.Compressions: return AnalyticCprProtocol.CCLSCPR;
                case ResuscitationProtocolType.Ventilations: return AnalyticCprProtocol.VentilationSimulation;
                case ResuscitationProtocolType.Choking: return AnalyticCprProtocol.Choking;
                // Unlike the BLE and USB mappings, an unlisted protocol throws here rather than
                // defaulting.
                default: throw new ArgumentException($"{protocolEnum}");
            }
        }

        /// <summary>
        /// Maps the Xamarin.Forms device idiom to the analytics device type.
        /// </summary>
        public static DeviceType ToAnalyticDeviceType(this TargetIdiom idiom)
        {
            switch (idiom)
            {
                case TargetIdiom.Phone: return DeviceType.SmartPhone;
                case TargetIdiom.Tablet: return DeviceType.Tablet;
                case TargetIdiom.Desktop: return DeviceType.Pc;
                case TargetIdiom.TV: return DeviceType.Tv;
                case TargetIdiom.Watch: return DeviceType.Watch;
                // Idioms with no case, such as Unsupported, throw, so callers reporting from an
                // unknown platform must handle the exception.
                default: throw new ArgumentException($"{idiom}");
            }
        }

        /// <summary>
        /// Localized display name of an export file type; values without a case give an empty
        /// string.
        /// </summary>
        public static string ToResources(this FileType value)
        {
            switch (value)
            {
                case FileType.Csv: return Resources.CSV;
                case FileType.Pdf: return Resources.PDF;
                case FileType.Xml: return Resources.XML;
                case FileType.Xlsx: return Resources.Xlsx;
                case FileType.Ssj: return Resources.Ssj;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// File extension, without the leading dot, for each export type; values without a case
        /// give an empty string.
        /// </summary>
        public static string GetFileType(this FileType value)
        {
            switch (value)
            {
                case FileType.Csv: return "csv";
                case FileType.Pdf: return "pdf";
                case FileType.Xml: return "xml";
                case FileType.Xlsx: return "xlsx";
                // The Ssj type is written with a json extension rather than one named after the
                // type.
                case FileType.Ssj: return "json";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Display label for a rescuer target; ToChestCompressionTargetType turns the same label
        /// back into the value.
        /// </summary>
        public static string ToResources(this ChestCompressionTargetType value)
        {
            switch (value)
            {
                case ChestCompressionTargetType.SingleRescuer: return Resources.Chest_Compression_Fraction_Target_70;
                case ChestCompressionTargetType.TwoRescuers: return Resources.Chest_Compression_Fraction_Target_80;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Display label for a compression-to-ventilation ratio; ToCprType reverses it by comparing
        /// with the same four resources.
        /// </summary>
        public static string ToResources(this CprType value)
        {
            switch (value)
            {
                case CprType.To30_2: return Resources.CPR_30_2;
                case CprType.To15_2: return Resources.CPR_15_2;
                case CprType.To15_1: return Resources.CPR_15_1;
                case CprType.To10_1: return Resources.CPR_10_1;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Display label for a resuscitation protocol. Choking has no case, so it gets an empty
        /// string; ToResuscitationProtocolType reverses the other four.
        /// </summary>
        public static string ToResources(this ResuscitationProtocolType value)
        {
            switch (value)
            {
                case ResuscitationProtocolType.HPCPR: return Resources.HPCPR;
                case ResuscitationProtocolType.CPR: return Resources.CPR;
                case ResuscitationProtocolType.Compressions: return Resources.CompressionOnly;
                case ResuscitationProtocolType.Ventilations: return Resources.VentilationOnly;
                // An empty result also comes back for any other value, so callers showing this
                // text should expect a blank label.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Menu label for a device action. isAed switches the Info and Rename labels between the
        /// AED and manikin wording; the other options share one label.
        /// </summary>
        public static string ToResources(this DeviceMenuOptions value, bool isAed = false)
        {
            switch (value)
            {
                case DeviceMenuOptions.Disconnect: return Resources.ManikinsView_Item_Disconnect;
                // ToManikinOption only recognizes the manikin Info label, so the AED Info label
                // produced here does not map back to an option.
                case DeviceMenuOptions.Info: return isAed ? Resources.ManikinsView_Aed_Info : Resources.ManikinsView_Manikin_Info;
                case DeviceMenuOptions.Rename: return isAed ? Resources.Rename : Resources.RenameManikin;
                case DeviceMenuOptions.InstallUpdate: return Resources.Install_Update;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Display label for when a session starts; values without a case give an empty string.
        /// </summary>
        public static string ToResources(this SessionStartType value)
        {
            switch (value)
            {
                case SessionStartType.Immediately: return Resources.Immediately;
                case SessionStartType.OnFirstCompression: return Resources.On_First_Compression;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Two-letter code for each of the 16 AED voice languages; values without a case give an
        /// empty string.
        /// </summary>
        public static string ToShortResources(this AedLanguagesType value)
        {
            switch (value)
            {
                case AedLanguagesType.Norwegian: return "NO";
                case AedLanguagesType.English: return "EN";
                case AedLanguagesType.Swedish: return "SV";
                case AedLanguagesType.Dutch: return "NL";
                case AedLanguagesType.Japanese: return "JA";
                case AedLanguagesType.French: return "FR";
                case AedLanguagesType.Finnish: return "FI";
                case AedLanguagesType.Italian: return "IT";
                case AedLanguagesType.German: return "DE";
                case AedLanguagesType.Danish: return "DA";
                case AedLanguagesType.Korean: return "KO";
                case AedLanguagesType.Spanish: return "ES";
                case AedLanguagesType.Polish: return "PL";
                case AedLanguagesType.Chinese: return "ZL";
                case AedLanguagesType.Portugal: return "PT";
                case AedLanguagesType.PortugalBrazil: return "BR";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Language names are written as literals in their own language instead of coming from
        /// Resources, so they read the same whatever language the app is shown in.
        /// </summary>
        public static string ToResources(this AedLanguagesType value)
        {
            switch (value)
            {
                case AedLanguagesType.Norwegian: return "Norsk";
                case AedLanguagesType.English: return "English";
                case AedLanguagesType.Swedish: return "Svenska";
                case AedLanguagesType.Dutch: return "Nederlands";
                case AedLanguagesType.Japanese: return "日本語 (Japan)";
                case AedLanguagesType.French: return "Français";
                case AedLanguagesType.Finnish: return "Suomi";
                case AedLanguagesType.Italian: return "Italiano";
                case AedLanguagesType.German: return "Deutsch";
                case AedLanguagesType.Danish: return "Dansk";
                case AedLanguagesType.Korean: return "한국어 (Korea)";
                case AedLanguagesType.Spanish: return "Español";
                case AedLanguagesType.Polish: return "Polski";
                case AedLanguagesType.Chinese: return "中文 (China)";
                case AedLanguagesType.Portugal: return "Português (Portugal)";
                case AedLanguagesType.PortugalBrazil: return "Português (Brasil)";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Returns the compression and ventilation counts of one cycle for a protocol;
        /// ToDescription uses them in the cycle hint texts.
        /// </summary>
        public static (int compressionsNumber, int ventilationsNumber) GetCompressionVentilationNumbers(this ResuscitationProtocolType value, CprType? cprType)
        {
            switch (value)
            {
                // HPCPR always gives 30 and 2, whatever cprType is passed.
                case ResuscitationProtocolType.HPCPR: return (30, 2);
                // For CPR the counts come from the ratio, for example To15_2 gives (15, 2); with
                // no ratio set, the result is (0, 0).
                case ResuscitationProtocolType.CPR: return cprType == null ? (0, 0) : cprType.Value.GetCompressionVentilationNumbers();
                case ResuscitationProtocolType.Ventilations:
                // Ventilations, Compressions, Choking and any other protocol have no fixed cycle,
                // so they give (0, 0).
                default: return (0, 0);
            }
        }

        /// <summary>
        /// True for the protocols that include chest compressions: Compressions, CPR and HPCPR.
        /// Ventilations and Choking give false.
        /// </summary>
        public static bool HasCompressionProtocol(this ResuscitationProtocolType protocolType)
        {
            return protocolType is ResuscitationProtocolType.Compressions or ResuscitationProtocolType.CPR or ResuscitationProtocolType.HPCPR;
        }

        /// <summary>
        /// True for the protocols that include ventilations: CPR, HPCPR and Ventilations.
        /// Compressions and Choking give false.
        /// </summary>
        public static bool HasVentilationProtocol(this ResuscitationProtocolType protocolType)
        {
            return protocolType is ResuscitationProtocolType.CPR or ResuscitationProtocolType.HPCPR or ResuscitationProtocolType.Ventilations;
        }

        /// <summary>
        /// Splits a ratio value into its counts, for example To10_1 gives (10, 1); values without a
        /// case give (0, 0).
        /// </summary>
        public static (int compressionsNumber, int ventilationsNumber) GetCompressionVentilationNumbers(this CprType value)
        {
            switch (value)
            {
                case CprType.To30_2: return (30, 2);
                case CprType.To15_2: return (15, 2);
                case CprType.To15_1: return (15, 1);
                case CprType.To10_1: return (10, 1);
                default: return (0, 0);
            }
        }

        /// <summary>
        /// Turns a protocol label back into the protocol. The tests run in a fixed order, and any
        /// string that matches none of them, null included, ends as Compressions.
        /// </summary>
        public static ResuscitationProtocolType ToResuscitationProtocolType(this string value)
        {
            // HPCPR is matched by equality before the CPR test, so its label is classified as
            // HPCPR even if it contains the CPR text.
            if (value == Resources.HPCPR) return ResuscitationProtocolType.HPCPR;
            // CPR is matched by containment rather than equality, so any string that includes the
            // CPR label maps to CPR. The null-conditional call with == true lets null skip this
            // test without throwing.
            if (value?.Contains(Resources.CPR) == true) return ResuscitationProtocolType.CPR;
            if (value == Resources.CompressionOnly) return ResuscitationProtocolType.Compressions;
            // Ventilations needs an exact match; every other string falls back to Compressions.
            return value == Resources.VentilationOnly ? ResuscitationProtocolType.Ventilations : ResuscitationProtocolType.Compressions;
        }

        /// <summary>
        /// Display label for a guideline set; any value not listed, custom settings among them,
        /// shows the Custom label.
        /// </summary>
        public static string ToResources(this GuidelineType value)
        {
            switch (value)
            {
                case GuidelineType.Aha: return Resources.Aha;
                case GuidelineType.Erc: return Resources.Erc;
                case GuidelineType.Srfac: return Resources.Srfac;
                // Because the default branch returns Custom, this method never returns an empty
                // string, unlike the other ToResources methods.
                default: return Resources.Custom;
            }
        }

        /// <summary>
        /// Turns a ratio label back into its CprType by exact comparison with the labels
        /// ToResources uses.
        /// </summary>
        public static CprType ToCprType(this string resources)
        {
            if (resources == Resources.CPR_30_2) return CprType.To30_2;
            if (resources == Resources.CPR_15_2) return CprType.To15_2;
            if (resources == Resources.CPR_15_1) return CprType.To15_1;
            // Any unmatched string, null included, becomes To30_2, the same value as an exact
            // To30_2 match.
            return resources == Resources.CPR_10_1 ? CprType.To10_1 : CprType.To30_2;
        }

        /// <summary>
        /// Turns a target label back into its rescuer target; only the TwoRescuers label gives
        /// TwoRescuers, and anything else gives SingleRescuer.
        /// </summary>
        public static ChestCompressionTargetType ToChestCompressionTargetType(this string resources)
        {
            if (resources == Resources.Chest_Compression_Fraction_Target_70) return ChestCompressionTargetType.SingleRescuer;
            return resources == Resources.Chest_Compression_Fraction_Target_80 ? ChestCompressionTargetType.TwoRescuers : ChestCompressionTargetType.SingleRescuer;
        }

        /// <summary>
        /// Turns an export label back into a file type, or null when nothing matches.
        /// </summary>
        public static FileType? ToExportType(this string resources)
        {
            if (resources == Resources.CSV) return FileType.Csv;
            if (resources == Resources.PDF) return FileType.Pdf;
            if (resources == Resources.XML) return FileType.Xml;
            // Ssj has a label in ToResources but no comparison here, so its label gives null.
            return resources == Resources.Xlsx ? FileType.Xlsx : (FileType?)null;
        }

        /// <summary>
        /// Turns a menu label back into a device option. Only the manikin Info and Disconnect
        /// labels are recognized.
        /// </summary>
        public static DeviceMenuOptions? ToManikinOption(this string resources)
        {
            if (resources == Resources.ManikinsView_Manikin_Info) return DeviceMenuOptions.Info;
            if (resources == Resources.ManikinsView_Item_Disconnect) return DeviceMenuOptions.Disconnect;
            // Rename, InstallUpdate and the AED Info label all return null, so callers must treat
            // null as an unhandled selection.
            return null;
        }

        /// <summary>
        /// Maps a guideline set to its organisation. Guideline values without a case keep the
        /// organisation the caller passes in, or Aha when none is given.
        /// </summary>
        public static GuidelinesOrganisation ToGuidelinesOrganisation(this GuidelineType guideline, GuidelinesOrganisation currentOrganization = GuidelinesOrganisation.Aha)
        {
            switch (guideline)
            {
                case GuidelineType.Aha: return GuidelinesOrganisation.Aha;
                case GuidelineType.Erc: return GuidelinesOrganisation.Erc;
                case GuidelineType.Srfac: return GuidelinesOrganisation.Srfac;
                // For example, a custom guideline set with currentOrganization Erc returns Erc,
                // which leaves the existing organisation unchanged.
                default: return currentOrganization;
            }
        }

        /// <summary>
        /// Chooses the heading for a hint. Hints about the same measure share one heading, for
        /// example all three compression rate hints use the compression rate title.
        /// </summary>
        public static string ToTitle(this SKNGHintType type)
        {
            switch (type)
            {
                case SKNGHintType.Good: return Resources.Hints_Good_Job;
                case SKNGHintType.CompressDeeper:
                case SKNGHintType.CompressionTooDeep: return Resources.Hints_Compression_Depth;
                case SKNGHintType.IncompleteRelease: return Resources.Hints_Compression_Recoil;
                case SKNGHintType.CompressionLowAndHighRate:
                case SKNGHintType.LowCompressionRate:
                case SKNGHintType.CompressionRateHigh: return Resources.Hints_Compression_Rate;
                case SKNGHintType.VentilationLowAndRateHigh:
                case SKNGHintType.VentilationRateHigh:
                case SKNGHintType.VentilationRateLow: return Resources.Hints_Ventilation_Rate;
                case SKNGHintType.FlowFraction: return Resources.Hints_Chest_Compression_Fraction;
                case SKNGHintType.WrongHandPosition: return Resources.Hints_Hand_Position;
                case SKNGHintType.CompressionCycles:
                case SKNGHintType.VentilationCycles: return Resources.Hints_CPR_Cycle;
                case SKNGHintType.VentilationVolumeTooMuch:
                case SKNGHintType.VentilationVolumeTooLittle: return Resources.Hints_Ventilation_Volume;
                case SKNGHintType.PreVentsTooFewScoreReduction:
                case SKNGHintType.PreVentsTooManyScoreReduction: return Resources.Hints_Pre_Ventilation;
                // FastInflationTime, SlowInflationTime and UnKnown have no case, so their title is
                // empty.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Builds the body text for a hint. Only the rate and cycle cases read session, so Limits
        /// and Protocol must be set for those hints and are not read for the others.
        /// </summary>
        public static string ToDescription(this SKNGHintType type, TraningSessionDataModel session)
        {
            switch (type)
            {
                case SKNGHintType.Good: return Resources.Hints_Good_Job_Description;
                case SKNGHintType.CompressDeeper: return Resources.Hints_Compression_Depth_Description;
                case SKNGHintType.CompressionTooDeep: return Resources.Hints_Compression_Deeper;
                case SKNGHintType.IncompleteRelease: return Resources.Hints_Compression_Recoil_Description;
                // Rate ranges are inserted as "lower-upper"; for example, compression limits of
                // 100 and 120 fill the mask with "100-120". Each rate hint picks its own format
                // string.
                case SKNGHintType.CompressionLowAndHighRate: return string.Format(Resources.Hints_Compression_Rate_Description_Mask, $"{session.Limits.CompressionRateLimits.LowerLimit}-{session.Limits.CompressionRateLimits.UpperLimit}");
                case SKNGHintType.CompressionRateHigh: return string.Format(Resources.Hints_Compression_Rate_Slow_Description_Mask,
                    $"{session.Limits.CompressionRateLimits.LowerLimit}-{session.Limits.CompressionRateLimits.UpperLimit}");
                case SKNGHintType.LowCompressionRate: return string.Format(Resources.Hints_Compression_Rate_Fast_Description_Mask,
                    $"{session.Limits.CompressionRateLimits.LowerLimit}-{session.Limits.CompressionRateLimits.UpperLimit}");
                case SKNGHintType.VentilationLowAndRateHigh: return string.Format(Resources.Hints_Ventilation_Rate_Description_Mask, $"{session.Limits.VentilationRateLimits.LowerLimit}-{session.Limits.VentilationRateLimits.UpperLimit}");
                case SKNGHintType.VentilationRateHigh: return string.Format(Resources.Hints_Ventilation_Rate_Reduce_Description_Mask, $"{session.Limits.VentilationRateLimits.LowerLimit}-{session.Limits.VentilationRateLimits.UpperLimit}");
                case SKNGHintType.VentilationRateLow: return string.Format(Resources.Hints_Ventilation_Rate_Increase_Description_Mask, $"{session.Limits.VentilationRateLimits.LowerLimit}-{session.Limits.VentilationRateLimits.UpperLimit}");
                case SKNGHintType.FlowFraction: return Resources.Hints_Chest_Compression_Fraction_Description;
                case SKNGHintType.WrongHandPosition: return Resources.Hints_Hand_Position_Description;
                // The cycle hints insert one count from GetCompressionVentilationNumbers; for
                // example, CPR with To30_2 inserts "30" here and "2" for the ventilation cycle
                // hint, while a Compressions session inserts "0".
                case SKNGHintType.CompressionCycles: return string.Format(Resources.Hints_CPR_Cycle_Description_Compression_Mask,
                    $"{session.Protocol.GetCompressionVentilationNumbers(session.CprType).compressionsNumber}");
                case SKNGHintType.VentilationCycles: return string.Format(Resources.Hints_CPR_Cycle_Description_Ventilation_Mask,
                    $"{session.Protocol.GetCompressionVentilationNumbers(session.CprType).ventilationsNumber}");
                case SKNGHintType.VentilationVolumeTooMuch: return Resources.Hints_Ventilation_Volume_Max_Volume_Description;
                case SKNGHintType.VentilationVolumeTooLittle: return Resources.Hints_Ventilation_Volume_Description;
                case SKNGHintType.PreVentsTooFewScoreReduction:
                case SKNGHintType.PreVentsTooManyScoreReduction: return Resources.Hints_Pre_Ventilation_Description;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Converts a library hint into the app's hint value of the same name, one to one.
        /// </summary>
        public static SKNGHintType ToSKNGHintType(this HintType hintType)
        {
            switch (hintType)
            {
                case HintType.CompressDeeper: return SKNGHintType.CompressDeeper;
                case HintType.CompressionCycles: return SKNGHintType.CompressionCycles;
                case HintType.CompressionRateHigh: return SKNGHintType.CompressionRateHigh;
                case HintType.CompressionTooDeep: return SKNGHintType.CompressionTooDeep;
                case HintType.FastInflationTime: return SKNGHintType.FastInflationTime;
                case HintType.FlowFraction: return SKNGHintType.FlowFraction;
                case HintType.Good: return SKNGHintType.Good;
                case HintType.IncompleteRelease: return SKNGHintType.IncompleteRelease;
                case HintType.LowCompressionRate: return SKNGHintType.LowCompressionRate;
                case HintType.PreVentsTooFewScoreReduction: return SKNGHintType.PreVentsTooFewScoreReduction;
                case HintType.PreVentsTooManyScoreReduction: return SKNGHintType.PreVentsTooManyScoreReduction;
                case HintType.SlowInflationTime: return SKNGHintType.SlowInflationTime;
                case HintType.UnknownHint: return SKNGHintType.UnKnown;
                case HintType.VentilationCycles: return SKNGHintType.VentilationCycles;
                case HintType.VentilationRateHigh: return SKNGHintType.VentilationRateHigh;
                case HintType.VentilationRateLow: return SKNGHintType.VentilationRateLow;
                case HintType.VentilationVolumeTooLittle: return SKNGHintType.VentilationVolumeTooLittle;
                case HintType.VentilationVolumeTooMuch: return SKNGHintType.VentilationVolumeTooMuch;
                case HintType.WrongHandPosition: return SKNGHintType.WrongHandPosition;
                // UnknownHint and any value without a case both map to UnKnown, so a new library
                // hint shows up as UnKnown rather than throwing.
                default: return SKNGHintType.UnKnown;
            }
        }

        /// <summary>
        /// Picks the AED broadcast command parameter that selects a voice language.
        /// </summary>
        public static EAedCommandParameters ToAedLanguage(this AedLanguagesType language)
        {
            switch (language)
            {
                case AedLanguagesType.Norwegian: return EAedCommandParameters.LANGUAGE_NORWEGIAN;
                case AedLanguagesType.English: return EAedCommandParameters.LANGUAGE_ENGLISH;
                case AedLanguagesType.Swedish: return EAedCommandParameters.LANGUAGE_SWEDISH;
                case AedLanguagesType.Dutch: return EAedCommandParameters.LANGUAGE_DUTCH;
                case AedLanguagesType.Japanese: return EAedCommandParameters.LANGUAGE_JAPANESE;
                case AedLanguagesType.French: return EAedCommandParameters.LANGUAGE_FRENCH;
                case AedLanguagesType.Finnish: return EAedCommandParameters.LANGUAGE_FINNISH;
                case AedLanguagesType.Italian: return EAedCommandParameters.LANGUAGE_ITALIAN;
                case AedLanguagesType.German: return EAedCommandParameters.LANGUAGE_GERMAN;
                case AedLanguagesType.Danish: return EAedCommandParameters.LANGUAGE_DANISH;
                case AedLanguagesType.Korean: return EAedCommandParameters.LANGUAGE_KOREAN;
                case AedLanguagesType.Spanish: return EAedCommandParameters.LANGUAGE_SPANISH;
                case AedLanguagesType.Polish: return EAedCommandParameters.LANGUAGE_POLISH;
                case AedLanguagesType.Chinese: return EAedCommandParameters.LANGUAGE_CHINESE;
                case AedLanguagesType.PortugalBrazil: return EAedCommandParameters.LANGUAGE_PORTUGAL_BRAZIL;
                case AedLanguagesType.Portugal: return EAedCommandParameters.LANGUAGE_PORTUGAL;
                // Unlisted languages fall back to English; ToLanguage uses the same fallback, so
                // the 16 listed languages survive a round trip through both methods.
                default: return EAedCommandParameters.LANGUAGE_ENGLISH;
            }
        }

        /// <summary>
        /// Reverse of ToAedLanguage for the 16 language parameters; any other command parameter is
        /// read as English.
        /// </summary>
        public static AedLanguagesType ToLanguage(this EAedCommandParameters command)
        {
            switch (command)
            {
                case EAedCommandParameters.LANGUAGE_NORWEGIAN: return AedLanguagesType.Norwegian;
                case EAedCommandParameters.LANGUAGE_ENGLISH: return AedLanguagesType.English;
                case EAedCommandParameters.LANGUAGE_SWEDISH: return AedLanguagesType.Swedish;
                case EAedCommandParameters.LANGUAGE_DUTCH: return AedLanguagesType.Dutch;
                case EAedCommandParameters.LANGUAGE_JAPANESE: return AedLanguagesType.Japanese;
                case EAedCommandParameters.LANGUAGE_FRENCH: return AedLanguagesType.French;
                case EAedCommandParameters.LANGUAGE_FINNISH: return AedLanguagesType.Finnish;
                case EAedCommandParameters.LANGUAGE_ITALIAN: return AedLanguagesType.Italian;
                case EAedCommandParameters.LANGUAGE_GERMAN: return AedLanguagesType.German;
                case EAedCommandParameters.LANGUAGE_DANISH: return AedLanguagesType.Danish;
                case EAedCommandParameters.LANGUAGE_KOREAN: return AedLanguagesType.Korean;
                case EAedCommandParameters.LANGUAGE_SPANISH: return AedLanguagesType.Spanish;
                case EAedCommandParameters.LANGUAGE_POLISH: return AedLanguagesType.Polish;
                case EAedCommandParameters.LANGUAGE_CHINESE: return AedLanguagesType.Chinese;
                case EAedCommandParameters.LANGUAGE_PORTUGAL_BRAZIL: return AedLanguagesType.PortugalBrazil;
                case EAedCommandParameters.LANGUAGE_PORTUGAL: return AedLanguagesType.Portugal;
                default: return AedLanguagesType.English;
            }
        }

        /// <summary>
        /// Picks the AED pads command. Pads forced on or off send the matching command, and any
        /// other value lets the device decide from the ECG.
        /// </summary>
        public static EAedCommandParameters ToAedPads(this PadsType padsType)
        {
            switch (padsType)
            {
                case PadsType.NotOverriden: return EAedCommandParameters.PADS_BASED_ON_ECG;
                case PadsType.OverridenAsPadsOff: return EAedCommandParameters.FORCE_PADS_OFF;
                case PadsType.OverridenAsPadsOn: return EAedCommandParameters.FORCE_PADS_ON;
                default: return EAedCommandParameters.PADS_BASED_ON_ECG;
            }
        }

        /// <summary>
        /// Picks the AED scenario command; unlisted values send END_SCENARIO.
        /// </summary>
        public static EAedCommandParameters ToAedControlScenario(this ControlScenarioType controlScenario)
        {
            switch (controlScenario)
            {
                case ControlScenarioType.End: return EAedCommandParameters.END_SCENARIO;
                case ControlScenarioType.PrepareNew: return EAedCommandParameters.PREPARE_NEW_SCENARIO;
                case ControlScenarioType.Pause: return EAedCommandParameters.PAUSE_SCENARIO;
                case ControlScenarioType.Resume: return EAedCommandParameters.RESUME_SCENARIO;
                default: return EAedCommandParameters.END_SCENARIO;
            }
        }

        /// <summary>
        /// Picks the AED CPR cycle command for the International and Norwegian cycle durations.
        /// </summary>
        public static EAedCommandParameters ToAedCprPauseDuration(this CPRCycleDuration cprPauseDuration)
        {
            switch (cprPauseDuration)
            {
                case CPRCycleDuration.International: return EAedCommandParameters.CPR_CYCLE_INTERNATIONAL;
                case CPRCycleDuration.Norwegian: return EAedCommandParameters.CPR_CYCLE_NORWEGIAN;
                default: return EAedCommandParameters.PADS_BASED_ON_ECG;
            }
        }

        /// <summary>
        /// Localized label for each firmware installation state; values without a case give an
        /// empty string.
        /// </summary>
        public static string ToResource(this EFirmwareInstallationState type)
        {
            switch (type)
            {
                case EFirmwareInstallationState.Complete: return Resources.Complete;
                case EFirmwareInstallationState.Cancelled: return Resources.Cancelled;
                case EFirmwareInstallationState.Error: return Resources.Error;
                case EFirmwareInstallationState.Idle: return Resources.Idle;
                case EFirmwareInstallationState.Validating: return Resources.Validating;
                case EFirmwareInstallationState.Uploading: return Resources.Uploading;
                case EFirmwareInstallationState.Paused: return Resources.Paused;
                case EFirmwareInstallationState.Testing: return Resources.Testing;
                case EFirmwareInstallationState.Confirming: return Resources.Confirming;
                case EFirmwareInstallationState.Resetting: return Resources.Resetting;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// True only for the two Pro subscription variants, with or without login; every other
        /// subscription gives false.
        /// </summary>
        public static bool IsProVersion(this SubscriptionVersion versionType)
        {
            return versionType is SubscriptionVersion.ProNoLogin or SubscriptionVersion.ProWithLogin;
        }

        /// <summary>
        /// Localized label for a firmware module in the install view; modules other than Ble and
        /// Main give an empty string.
        /// </summary>
        public static string ToResource(this FirmwareModuleType moduleType)
        {
            switch (moduleType)
            {
                case FirmwareModuleType.Ble: return Resources.InstallFirmwareView_Ble;
                case FirmwareModuleType.Main: return Resources.InstallFirmwareView_Main;
                default: return string.Empty;
            }
        }
    }
}
