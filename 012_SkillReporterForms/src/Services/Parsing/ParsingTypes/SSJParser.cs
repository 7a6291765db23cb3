/*
 * Converts one recorded training session into SSJ JSON and writes it to a stream supplied by the
 * caller. The single method copies device metadata, guideline limits, session timing, statistics,
 * scores and per-event lists from the session model into an SsjFileWriter object. It then
 * serializes that object once with Newtonsoft.Json and writes the text as UTF-16. Control runs top
 * to bottom inside one try block, so any required part of the session that is missing stops the
 * export, and the exception goes to AsyncErrorHandler rather than to the caller. After a
 * successful write the stream is closed along with its writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.Events;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Events;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Guidelines;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.SessionResults;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Statistics;
using Newtonsoft.Json;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Training;
using Xamarin.Essentials;
using Score = Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.SessionResults.Score;
using ManikinInfo = Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.DeviceInfo.ManikinInfo;
using Statistics = Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Statistics.Statistics;
using Events = Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Events.Events;

namespace SkillReporter.Forms.Services.Parsing.ParsingTypes
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of exports. Each call builds its own
    /// writer object from scratch and shares nothing with other calls.
    /// </summary>
    public class SSJParser
    {
        /// <summary>
        /// Fills the writer section by section and serializes only at the end. Nothing reaches the
        /// stream until every section is built, so a failure while mapping leaves the stream
        /// untouched. The returned task also completes normally when something fails, because the
        /// catch below swallows the exception after reporting it. Awaiting this method therefore
        /// cannot tell a caller whether a file was written.
        /// </summary>
        public async Task ParserSession(Stream stream, TraningSessionDataModel session)
        {
            // Covers both mapping and writing. A null section, a pause length too large for an
            // int, or an I/O error during the write all land in the same catch.
            try
            {
                // These locals feed the statistics block. Neither is null-checked, so the session
                // must carry CprData, or the first member access on it further down throws and the
                // export ends in the catch.
                CurrentCprDataModel currentCprData = session.CprData;
                // Used only for the HP CPR ventilation rate, and must be non-null there. The pause
                // value further down reads the same object again through session.SessionStatistic
                // instead of this local.
                SessionStatisticModel sessionStatistic = session.SessionStatistic;

                // The writer object is held in a variable called parser. ApplicationName is read
                // at runtime through Xamarin.Essentials AppInfo, so it records the package
                // identifier of the app doing the export rather than a constant.
                var parser = new SsjFileWriter
                {
                    ApplicationName = AppInfo.PackageName
                };

                // When device info is missing, ManikinInformation and Guidelines keep whatever
                // values the writer object starts with. Every section after this block is still
                // filled, so a missing device does not stop the export.
                if (session.DeviceInfo != null)
                {
                    // Only the manikin type and serial number are carried over from the device
                    // info. No other device fields reach this part of the output.
                    parser.ManikinInformation = new ManikinInfo()
                    {
                        ManikinType = session.DeviceInfo.ManikinType,
                        SerialNumber = session.DeviceInfo.SerialNumber
                    };

                    // Each guideline group is mapped on its own. A group missing on the device
                    // becomes null in the output rather than an empty object, and the other groups
                    // are not affected. Most fields copy across under the same name. Two do not:
                    // MinimumDepthForCompressionDetection goes into
                    // MinDepthForCompressionDetection, and PreVentilationUsage is cast to int and
                    // goes into PreVentilationsUsage. In the description, GeographicRegion,
                    // Organization and PatientAgeType are turned into text with ToString, and they
                    // are read without a null check once the description itself exists.
                    parser.Guidelines = new Guidelines()
                    {
                        CompressionCountGuideline = session.DeviceInfo.CompressionCountGuideline != null
                            ? new CompressionCountGuideline()
                            {
                                MinimumNumberOfCompressionsPerCycleForCompressionsOnly = session.DeviceInfo
                                    .CompressionCountGuideline
                                    .MinimumNumberOfCompressionsPerCycleForCompressionsOnly,
                                NumberOfCompressionsPerCycleForSingleRescuerCpr = session.DeviceInfo
                                    .CompressionCountGuideline.NumberOfCompressionsPerCycleForSingleRescuerCpr,
                                NumberOfCompressionsPerCycleForTwoRescuerCpr = session.DeviceInfo
                                    .CompressionCountGuideline.NumberOfCompressionsPerCycleForTwoRescuerCpr
                            }
                            : null,
                        CompressionDepthGuideline = session.DeviceInfo.CompressionDepthGuideline != null
                            ? new CompressionDepthGuideline()
                            {
                                DisableScorePenaltyOnToDeep =
                                    session.DeviceInfo.CompressionDepthGuideline.DisableScorePenaltyOnToDeep,
                                LowerLimit = session.DeviceInfo.CompressionDepthGuideline.LowerLimit,
                                UpperLimit = session.DeviceInfo.CompressionDepthGuideline.UpperLimit
                            }
                            : null,
                        CompressionDetectionGuideline = session.DeviceInfo.CompressionDetectionGuideline != null
                            ? new CompressionDetectionGuideline()
                            {
                                MinDepthForCompressionDetection = session.DeviceInfo.CompressionDetectionGuideline
                                    .MinimumDepthForCompressionDetection,
                                MinimumForceForCompressionDetection = session.DeviceInfo
                                    .CompressionDetectionGuideline.MinimumForceForCompressionDetection
                            }
                            : null,
                        CompressionInactivityGuideline = session.DeviceInfo.CompressionInactivityGuideline != null
                            ? new CompressionInactivityGuideline()
                            {
                                HighAlertFeedbackTimeoutInSeconds = session.DeviceInfo
                                    .CompressionInactivityGuideline.HighAlertFeedbackTimeoutInSeconds,
                                MinimumAcceptedFlowTimePercentageForCompressionsOnly = session.DeviceInfo
                                    .CompressionInactivityGuideline.MinimumAcceptedFlowTimePercentageForCompressionsOnly,
                                MinimumAcceptedFlowTimePercentageForSingleRescuerCpr = session.DeviceInfo
                                    .CompressionInactivityGuideline
                                    .MinimumAcceptedFlowTimePercentageForSingleRescuerCpr,
                                MinimumAcceptedFlowTimePercentageForTwoRescuerCpr = session.DeviceInfo
                                    .CompressionInactivityGuideline.MinimumAcceptedFlowTimePercentageForTwoRescuerCpr,
                                MinorAlertFeedbackTimeoutInSeconds = session.DeviceInfo.CompressionInactivityGuideline
                                    .MinorAlertFeedbackTimeoutInSeconds,
                                ModerateAlertFeedbackTimeoutInSeconds = session.DeviceInfo
                                    .CompressionInactivityGuideline.ModerateAlertFeedbackTimeoutInSeconds,
                                WarningFeedbackTimeoutInSeconds = session.DeviceInfo.CompressionInactivityGuideline
                                    .WarningFeedbackTimeoutInSeconds
                            }
                            : null,
                        CompressionRateGuideline = session.DeviceInfo.CompressionRateGuideline != null
                            ? new CompressionRateGuideline()
                            {
                                LowerLimit = session.DeviceInfo.CompressionRateGuideline.LowerLimit,
                                UpperLimit = session.DeviceInfo.CompressionRateGuideline.UpperLimit
                            }
                            : null,
                        CompressionReleaseGuideline = session.DeviceInfo.CompressionReleaseGuideline != null
                            ? new CompressionReleaseGuideline()
                            {
                                AcceptableReleaseDepth =
                                    session.DeviceInfo.CompressionReleaseGuideline.AcceptableReleaseDepth,
                                AcceptableReleaseForce =
                                    session.DeviceInfo.CompressionReleaseGuideline.AcceptableReleaseForce
                            }
                            : null,
                        GuidelinesDescription = session.DeviceInfo.GuidelinesDescription != null
                            ? new GuidelinesDescription()
                            {
                                GeographicRegion =
                                    session.DeviceInfo.GuidelinesDescription.GeographicRegion.ToString(),
                                IsUserDefined = session.DeviceInfo.GuidelinesDescription.IsUserDefined,
                                ModifiedDay = session.DeviceInfo.GuidelinesDescription.ModifiedDay,
                                ModifiedMonth = session.DeviceInfo.GuidelinesDescription.ModifiedMonth,
                                ModifiedYear = session.DeviceInfo.GuidelinesDescription.ModifiedYear,
                                Number = session.DeviceInfo.GuidelinesDescription.Number,
                                Organization = session.DeviceInfo.GuidelinesDescription.Organization.ToString(),
                                PatientAgeType = session.DeviceInfo.GuidelinesDescription.PatientAgeType.ToString(),
                                Year = session.DeviceInfo.GuidelinesDescription.Year
                            }
                            : null,
                        PreVentilationGuideline = session.DeviceInfo.PreVentilationGuideline != null
                            ? new PreVentilationGuideline()
                            {
                                MaximumNumber = session.DeviceInfo.PreVentilationGuideline.MaximumNumber,
                                MinimumNumber = session.DeviceInfo.PreVentilationGuideline.MinimumNumber,
                                PreVentilationsUsage = (int) session.DeviceInfo.PreVentilationGuideline.PreVentilationUsage
                            }
                            : null,
                        VentilationCountGuideline = session.DeviceInfo.VentilationCountGuideline != null
                            ? new VentilationCountGuideline()
                            {
                                MinimumNumberOfVentilationsForVentilationsOnly = session.DeviceInfo
                                    .VentilationCountGuideline.MinimumNumberOfVentilationsForVentilationsOnly,
                                NumberOfVentilationsPerCycleForSingleRescuerCpr = session.DeviceInfo
                                    .VentilationCountGuideline.NumberOfVentilationsPerCycleForSingleRescuerCpr,
                                NumberOfVentilationsPerCycleForTwoRescuerCpr = session.DeviceInfo
                                    .VentilationCountGuideline.NumberOfVentilationsPerCycleForTwoRescuerCpr
                            }
                            : null,
                        VentilationInflationTimeGuideline = session.DeviceInfo
                            .VentilationInflationTimeGuideline != null
                            ? new VentilationInflationTimeGuideline()
                            {
                                LowerLimit = session.DeviceInfo.VentilationInflationTimeGuideline.LowerLimit,
                                UpperLimit = session.DeviceInfo.VentilationInflationTimeGuideline.UpperLimit,
                            }
                            : null,
                        VentilationRateGuideline = session.DeviceInfo.VentilationRateGuideline != null
                            ? new VentilationRateGuideline()
                            {
                                LowerLimit = session.DeviceInfo.VentilationRateGuideline.LowerLimit,
                                UpperLimit = session.DeviceInfo.VentilationRateGuideline.UpperLimit,
                            }
                            : null,
                        VentilationVolumeGuideline = session.DeviceInfo.VentilationVolumeGuideline != null
                            ? new VentilationVolumeGuideline()
                            {
                                MaxVentilationVolumeInMl = session.DeviceInfo.VentilationVolumeGuideline
                                    .MaxVentilationVolumeInMl,
                                MinVentilationVolumeInMl = session.DeviceInfo.VentilationVolumeGuideline
                                    .MinVentilationVolumeInMl
                            }
                            : null,
                    };
                }

                // Requires session.EpisodeDuration to be set. ExpectedSessionDurationSec is the
                // TimeSpan's total seconds as a fraction, so a duration of two and a half minutes
                // gives 150.0. SessionStartTimeUtc is a tick count in 100-nanosecond units since
                // the start of year 1. ToUniversalTime leaves a UTC CreatedAt unchanged, but it
                // treats a value of unspecified kind as local time and shifts it by the device's
                // offset before the ticks are taken. Protocol is written as its integer value, and
                // the Id as its string form.
                parser.SessionInfo = new SessionInfo
                {
                    EpisodeDuration = new EpisodeDuration
                    {
                        LengthOfEpisode = session.EpisodeDuration.LengthOfEpisode,
                        StartTimeStamp = session.EpisodeDuration.StartTimeStamp,
                        StopTimeStamp = session.EpisodeDuration.StopTimeStamp
                    },
                    ExpectedSessionDurationSec = session.Duration.TotalSeconds,
                    SessionId = session.Id.ToString(),
                    SessionProtocol = (int) session.Protocol,
                    SessionStartTimeUtc = session.CreatedAt.ToUniversalTime().Ticks
                };

                // Unlike the guidelines, every statistics group object is always created. When a
                // group is missing from the CPR data, the null-conditional reads give it all-null
                // fields instead of leaving the group out. The longest pause is read with no null
                // checks along SessionStatistic and SummaryStatisticChestCompressionFraction. It
                // is then rounded by Math.Round's default round-half-to-even rule before
                // Convert.ToInt32. For example, 12.4 s gives 12, 12.5 s gives 12 and 13.5 s gives
                // 14. A value beyond the int range throws and ends in the catch.
                parser.Statistics = new Statistics()
                {
                    CompressionDepthStatistics = new CompressionDepthStatistics
                    {
                        AverageCompressionDepth = currentCprData.CompressionDepthStatistics?.AverageCompressionDepth,
                        PctAdequateDepth = currentCprData.CompressionDepthStatistics?.PctAdequateDepth,
                        PctCompWithCompleteRelease =
                            currentCprData.CompressionDepthStatistics?.PctCompWithCompleteRelease,
                        PctTooDeepDepth = currentCprData.CompressionDepthStatistics?.PctTooDeepDepth,
                        PctTooShallowDepth = currentCprData.CompressionDepthStatistics?.PctTooShallowDepth,
                        StdDevCompressionDepth = currentCprData.CompressionDepthStatistics?.StdDevCompressionDepth
                    },
                    CompressionRateStatistics = new CompressionRateStatistics
                    {
                        AverageCompressionRate = currentCprData.CompressionRateStatistics?.AverageCompressionRate,
                        PctAdequateRate = currentCprData.CompressionRateStatistics?.PctAdequateRate,
                        PctCompressionsTooFast = currentCprData.CompressionRateStatistics?.PctCompressionsTooFast,
                        PctCompressionsTooSlow = currentCprData.CompressionRateStatistics?.PctCompressionsTooSlow,
                        StdDevCompressionRate = currentCprData.CompressionRateStatistics?.StdDevCompressionRate
                    },
                    GeneralCompressionStatistics = new GeneralCompressionStatistics
                    {
                        AverageNumberOfCompressionsPerCycle = currentCprData.GeneralCompressionStatistics
                            ?.AverageNumberOfCompressionsPerCycle,
                        HandsOnTime = currentCprData.GeneralCompressionStatistics?.HandsOnTime,
                        MaxNumberOfCompressionsPerCycle = currentCprData.GeneralCompressionStatistics
                            ?.MaxNumberOfCompressionsPerCycle,
                        MinNumberOfCompressionsPerCycle = currentCprData.GeneralCompressionStatistics
                            ?.MinNumberOfCompressionsPerCycle,
                        NumberOfCompressionInactivityPeriods = currentCprData.GeneralCompressionStatistics
                            ?.NumberOfCompressionInactivityPeriods,
                        NumberOfCompressionsWithNoErrors = currentCprData.GeneralCompressionStatistics
                            ?.NumberOfCompressionsWithNoErrors,
                        PercentHandsOnTime = currentCprData.GeneralCompressionStatistics?.PercentHandsOnTime,
                        TotalNumberOfCompressionCycles = currentCprData.GeneralCompressionStatistics
                            ?.TotalNumberOfCompressionCycles,
                        TotalNumberOfCompressions = currentCprData.GeneralCompressionStatistics
                            ?.TotalNumberOfCompressions
                    },
                    GeneralVentilationStatistics = new GeneralVentilationStatistics
                    {
                        AverageNumberOfVentilationsPerCycle = currentCprData.GeneralVentilationStatistics
                            ?.AverageNumberOfVentilationsPerCycle,
                        AvgInflationTime = currentCprData.GeneralVentilationStatistics?.AvgInflationTime,
                        MaxNumberOfVentilationsPerCycle = currentCprData.GeneralVentilationStatistics
                            ?.MaxNumberOfVentilationsPerCycle,
                        MinNumberOfVentilationsPerCycle = currentCprData.GeneralVentilationStatistics
                            ?.MinNumberOfVentilationsPerCycle,
                        NumberOfVentilations = currentCprData.GeneralVentilationStatistics?.NumberOfVentilations,
                        TotalNumberOfVentilationCycles = currentCprData.GeneralVentilationStatistics
                            ?.TotalNumberOfVentilationCycles
                    },
                    VentilationRateStatistics = new VentilationRateStatistics
                    {
                        AvgVentilationRate = currentCprData.VentilationRateStatistics?.AvgVentilationRate,
                        PctVentilationAdequateRate =
                            currentCprData.VentilationRateStatistics?.PctVentilationAdequateRate,
                        PctVentilationTooFast = currentCprData.VentilationRateStatistics?.PctVentilationTooFast,
                        PctVentilationTooSlow = currentCprData.VentilationRateStatistics?.PctVentilationTooSlow,
                        StdDevVentilationRate = currentCprData.VentilationRateStatistics?.StdDevVentilationRate
                    },
                    VentilationVolumeStatistics = new VentilationVolumeStatistics
                    {
                        AvgVentilationVolume = currentCprData.VentilationVolumeStatistics?.AvgVentilationVolume,
                        PctVentilationAdequateVolume =
                            currentCprData.VentilationVolumeStatistics?.PctVentilationAdequateVolume,
                        PctVentilationExcessiveVolume = currentCprData.VentilationVolumeStatistics
                            ?.PctVentilationExcessiveVolume,
                        PctVentilationShallowVolume = currentCprData.VentilationVolumeStatistics
                            ?.PctVentilationShallowVolume,
                        StdDevVentilationVolume = currentCprData.VentilationVolumeStatistics?.StdDevVentilationVolume
                    },
                    HpCprStatistics = new HpCprStatistics
                    {
                        HpCprVentilationsPerMinute = sessionStatistic.SummaryStatisticVentilation?.VentilationRate
                    },
                    GeneralPauseStatistics = new GeneralPauseStatistics()
                    {
                        LongestPauseInSeconds = Convert.ToInt32(Math.Round(session.SessionStatistic
                            .SummaryStatisticChestCompressionFraction.LongestPauseDuration.TotalSeconds))
                    }
                };

                // The score fields are read without a null check, so a session without a Score
                // throws here.
                parser.Score = new Score()
                {
                    VentCyclesScoreReduction = session.Score.VentCyclesScoreReduction,
                    VentRateLowScoreReduction = session.Score.VentRateLowScoreReduction,
                    VentRateHighScoreReduction = session.Score.VentRateHighScoreReduction,
                    VentExcessiveScoreReduction = session.Score.VentExcessiveScoreReduction,
                    VentShallowScoreReduction = session.Score.VentShallowScoreReduction,
                    VentilationScore = session.Score.VentilationScore,
                    CompCyclesScoreReduction = session.Score.CompCyclesScoreReduction,
                    PreVentsTooFewScoreReduction = session.Score.PreVentsTooFewScoreReduction,
                    CompHandPosScoreReduction = session.Score.CompHandPosScoreReduction,
                    CompDeepDepthScoreReduction = session.Score.CompDeepDepthScoreReduction,
                    CompDepthScoreReduction = session.Score.CompDepthScoreReduction,
                    CompReleaseReductionScore = session.Score.CompReleaseReductionScore,
                    FlowFractionScoreReduction = session.Score.FlowFractionScoreReduction,
                    CompressionScore = session.Score.CompressionScore,
                    TotalScore = session.Score.TotalScore,
                    CompRateHighScoreReduction = session.Score.CompRateHighScoreReduction,
                    PreVentsTooManyScoreReduction = session.Score.PreVentsTooManyScoreReduction
                };

                // Handled the opposite way to Score. A session without AdditionalScoring still
                // exports, with an object whose four reductions are all null.
                parser.AdditionalScoring = new AdditionalScoring()
                {
                    InflationTimeFastScoreReduction = session.AdditionalScoring?.InflationTimeFastScoreReduction,
                    InflationTimeSlowScoreReduction = session.AdditionalScoring?.InflationTimeSlowScoreReduction,
                    VentsPerMinuteSlowScoreReduction = session.AdditionalScoring?.VentsPerMinuteSlowScoreReduction,
                    VentsPerMinuteFastScoreReduction = session.AdditionalScoring?.VentsPerMinuteFastScoreReduction,
                };

                // Each event list is built with ToList, keeps the order of its source, and comes
                // out empty when the source is empty. The three source collections must be
                // non-null, because Select on null throws. Cast turns each concrete event into its
                // interface type, so the lists hold interface elements. EventType is set as a
                // fixed string per list, so each serialized event carries its own kind.
                // InactivityDuration is written under the name CompressionInactivityTime.
                parser.Events = new Events
                {
                    CompressionEvents = session.CompressionData.Select(compression => new CompressionEvent
                    {
                        CompressionRate = compression.CompressionRate,
                        HandPosition = compression.HandPosition,
                        IncompleteRelease = compression.IncompleteRelease,
                        MaxCompressionDepth = compression.MaxCompressionDepth,
                        ReleaseDepth = compression.ReleaseDepth,
                        StartTime = compression.StartTime,
                        TimeToPeak = compression.TimeToPeak,
                        TimeToStop = compression.TimeToStop,
                        EventType = "CompressionEvent"
                    }).Cast<ICompressionEvent>().ToList(),
                    
                    VentilationEvents = session.VentilationData.Select(ventilation => new VentilationEvent
                    {
                        InflationTime = ventilation.InflationTime,
                        PeakVolume = ventilation.PeakVolume,
                        StartTime = ventilation.StartTime,
                        VentilationRate = ventilation.VentilationRate,
                        EventType = "VentilationEvent"
                    }).Cast<IVentilationEvent>().ToList(),
                    
                    InactivityEvents = session.InactivityData.Select(inactivity => new InactivityEvent
                    {
                        CompressionInactivityTime = inactivity.InactivityDuration,
                        StartTime = inactivity.StartTime,
                        EventType = "InactivityEvent"
                    }).Cast<IInactivityEvent>().ToList()
                };

                // No settings are passed, so the serializer's defaults apply to the whole writer
                // object. The complete document is built as one string in memory before any byte
                // is written.
                var ssjJson = JsonConvert.SerializeObject(parser);

                // Encoding.Unicode is UTF-16 little-endian, so whoever reads the stream must
                // decode it with the same encoding. Leaving the using block flushes the writer and
                // also closes the caller's stream, so the stream cannot be written to or read back
                // after this call.
                using (var sw = new StreamWriter(stream, Encoding.Unicode))
                    await sw.WriteAsync(ssjJson);
            }
            catch (Exception e)
            {
                // Reports the failure and returns normally, so the caller sees a completed task.
                // If the failure came during mapping, the stream was never wrapped and stays open
                // and empty. If it came while writing, disposal has already closed the stream,
                // which may hold partial text.
                AsyncErrorHandler.HandleException(e);
            }
        }
    }
}
