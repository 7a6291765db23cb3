/*
 * Gathers three decoded CPR statistics replies into one object and flattens their values into a
 * single set of read-only properties. Each flat property is an expression-bodied pass-through that
 * reads the matching member of one held reply when it is accessed. Nothing is copied or cached, so
 * replacing a held reply changes what later reads return. The three holders have internal setters,
 * so only code in the same assembly can swap them after construction. A pass-through can only be
 * read once its source reply is set; through the parameterless constructor all three start out
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb.Messages.CommunicationObjects
{
    /// <summary>
    /// Does no decoding or validation itself; every value comes already typed from one of the three
    /// reply objects.
    /// </summary>
    public class CprStatsDetails
    {
        /// <summary>
        /// Leaves all three source replies null; reading any flat property before they are assigned
        /// dereferences null and throws a NullReferenceException.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public CprStatsDetails()
        {

        }

        /// <summary>
        /// The parameter order is dependent stats, independent stats, scores, which differs from
        /// the order of the assignments below; callers must pass the independent stats second, not
        /// the scores.
        /// </summary>
        public CprStatsDetails(RplGlDependentStats guidelineDependentBasic,
                               RplGlIndependentStats guidelineIndependentBasic,
                               RplCprScores guidelineDependentScores)
        {
            GuidelineDependentBasic = guidelineDependentBasic;
            GuidelineDependentScores = guidelineDependentScores;
            // There are no null checks: null arguments are stored as given and only fail later,
            // when a property that reads them is accessed.
            GuidelineIndependentBasic = guidelineIndependentBasic;
        }

        /// <summary>
        /// Backs every property from DepthAdequatePerformance through
        /// StrokeLengthAdequatePerformance; while this is unset, each of those reads fails.
        /// </summary>
        public RplGlDependentStats GuidelineDependentBasic { get; internal set; }

        public short DepthAdequatePerformance => GuidelineDependentBasic.DepthAdequatePerformance;
        public short CorrectReleasePerformance => GuidelineDependentBasic.CorrectReleasePerformance;
        public short CompRateOkPerformance => GuidelineDependentBasic.CompRateOkPerformance;
        public short CompRateLowPerformance => GuidelineDependentBasic.CompRateLowPerformance;
        public short VolumeAdequatePerformance => GuidelineDependentBasic.VolumeAdequatePerformance;
        public short VolumeInsufficientPerformance => GuidelineDependentBasic.VolumeInsufficientPerformance;
        public short VentRateOkOngoingCompsPerformance => GuidelineDependentBasic.VentRateOkOngoingCompsPerformance;
        public short VentRateHighOngoingCompsPerformance => GuidelineDependentBasic.VentRateHighOngoingCompsPerformance;
        public short VentRateOkVentsOnlyPerformance => GuidelineDependentBasic.VentRateOkVentsOnlyPerformance;
        public short VentRateHighVentsOnlyPerformance => GuidelineDependentBasic.VentRateHighVentsOnlyPerformance;
        public short VentCorrectInflationTimePerformance => GuidelineDependentBasic.VentCorrectInflationTimePerformance;
        public short VentTooFastInflationTimePerformance => GuidelineDependentBasic.VentTooFastInflationTimePerformance;
        public short StrokeLengthAdequatePerformance =>GuidelineDependentBasic.StrokeLengthAdequatePerformance ;


       /// <summary>
       /// Backs the session timing, count, mean and deviation, hand position, inactivity and
       /// per-cycle properties, down to VentsPerMinute.
       /// </summary>
       public RplGlIndependentStats GuidelineIndependentBasic { get; internal set; }

        /// <summary>
        /// CprCardTimestamp is the only uint in the independent group; its raw value is forwarded
        /// with no conversion to a date or time.
        /// </summary>
        public uint CprCardTimestamp =>GuidelineIndependentBasic.CprCardTimestamp;

        /// <summary>
        /// Times such as SessionDuration and TimeFirstComp are forwarded as raw shorts; their unit
        /// is whatever the independent stats reply defines.
        /// </summary>
        public short SessionDuration => GuidelineIndependentBasic.SessionDuration;
        public short TimeFirstShock =>GuidelineIndependentBasic.TimeFirstShock ;
        public short TimeFirstComp => GuidelineIndependentBasic.TimeFirstComp;
        public short TimeFirstVent => GuidelineIndependentBasic.TimeFirstVent;
        public ushort NumCompsTotal => GuidelineIndependentBasic.NumCompsTotal;
        public ushort NumCompCycles => GuidelineIndependentBasic.NumCompCycles;
        public ushort NumVentsTotal => GuidelineIndependentBasic.NumVentsTotal;


        public ushort NumVentCycles => GuidelineIndependentBasic.NumVentCycles;


        public ushort SessionCompInactivityNumPeriods =>
            GuidelineIndependentBasic.SessionCompInactivityNumPeriods;

        public short MeanCompressionDepth => GuidelineIndependentBasic.MeanCompressionDepth;
        public short StdDevCompressionDepth => GuidelineIndependentBasic.StdDevCompressionDepth;
        public short MeanReleaseDepth => GuidelineIndependentBasic.MeanReleaseDepth;
        public short StdDevReleaseDepth => GuidelineIndependentBasic.StdDevReleaseDepth;
        public byte MeanCompressionRate => GuidelineIndependentBasic.MeanCompressionRate;
        public byte StdDevCompressionRate => GuidelineIndependentBasic.StdDevCompressionRate;
        public short MeanVentilationVolume => GuidelineIndependentBasic.MeanVentilationVolume;
        public short StdDevVentilationVolume => GuidelineIndependentBasic.StdDevVentilationVolume;
        public byte MeanVentilationRate => GuidelineIndependentBasic.MeanVentilationRate;
        public byte StdDevVentilationRate => GuidelineIndependentBasic.StdDevVentilationRate;
        public sbyte PercentOkHandPosition => GuidelineIndependentBasic.PercentOkHandPosition;


        public sbyte PercentXiphoidHandPositionError => GuidelineIndependentBasic.PercentXiphoidHandPositionError;

        public short MeanCompressionStrokeLength => GuidelineIndependentBasic.MeanCompressionStrokeLength;

        public short StdDevCompressionStrokeLength =>GuidelineIndependentBasic.StdDevCompressionStrokeLength ;

        public short AvgCompressionInactivityTime => GuidelineIndependentBasic.AvgCompressionInactivityTime;

        public short TotalCompressionInactivityTime => GuidelineIndependentBasic.TotalCompressionInactivityTime;

        public short MeanVentilationInflationTime =>GuidelineIndependentBasic.MeanVentilationInflationTime ;
        public short StdDevVentilationInflationTime =>GuidelineIndependentBasic.StdDevVentilationInflationTime ;
        public byte NumPreVents => GuidelineIndependentBasic.NumPreVents;
        public ushort AverageNumberOfVentilationsPerCycle =>GuidelineIndependentBasic.AverageNumberOfVentilationsPerCycle;
        public ushort MinNumberOfVentilationsPerCycle =>GuidelineIndependentBasic.MinNumberOfVentilationsPerCycle ;
        public ushort MaxNumberOfVentilationsPerCycle =>GuidelineIndependentBasic.MaxNumberOfVentilationsPerCycle ;
        public ushort AverageNumberOfCompressionsPerCycle =>GuidelineIndependentBasic.AverageNumberOfCompressionsPerCycle ;
        public ushort MinNumberOfCompressionsPerCycle =>GuidelineIndependentBasic.MinNumberOfCompressionsPerCycle ;
        public ushort MaxNumberOfCompressionsPerCycle => GuidelineIndependentBasic.MaxNumberOfCompressionsPerCycle;
        /// <summary>
        /// Carries a suffix naming its source type because the scores reply also has a
        /// FlowTimePerformance member, surfaced separately as FlowTimePerformanceRplCprScores; the
        /// two read different replies and need not agree.
        /// </summary>
        public byte FlowTimePerformanceRplGlIndependentStats => GuidelineIndependentBasic.FlowTimePerformance;
        public byte VentsPerMinute => GuidelineIndependentBasic.VentsPerMinute;


        /// <summary>
        /// Backs the score reduction, overall score and scoring mode properties, from
        /// CompReleaseScoreReduction to the end of the class.
        /// </summary>
        public RplCprScores GuidelineDependentScores { get; internal set; }

        public byte CompReleaseScoreReduction => GuidelineDependentScores.CompReleaseScoreReduction;
        public byte CompShallowDepthScoreReduction => GuidelineDependentScores.CompShallowDepthScoreReduction;
        public byte CompRateLowScoreReduction => GuidelineDependentScores.CompRateLowScoreReduction;
        public byte CompRateHighScoreReduction => GuidelineDependentScores.CompRateHighScoreReduction;
        public byte CompHandPositionScoreReduction => GuidelineDependentScores.CompHandPositionScoreReduction;
        /// <summary>
        /// Overall values such as CompOverallScore, VentOverallScore and CprScore are taken as
        /// reported; this class does not combine the individual reductions into them.
        /// </summary>
        public byte CompOverallScore => GuidelineDependentScores.CompOverallScore;
        public byte VentShallowScoreReduction => GuidelineDependentScores.VentShallowScoreReduction;
        public byte VentExcessiveScoreReduction => GuidelineDependentScores.VentExcessiveScoreReduction;
        public byte VentRateLowScoreReduction => GuidelineDependentScores.VentRateLowScoreReduction;
        public byte VentRateHighScoreReduction => GuidelineDependentScores.VentRateHighScoreReduction;
        public byte VentsPerSetScoreReduction => GuidelineDependentScores.VentsPerSetScoreReduction;
        public byte VentOverallScore => GuidelineDependentScores.VentOverallScore;
        /// <summary>
        /// Reads FlowTimePerformance from the scores reply, not from the independent stats;
        /// FlowTimePerformanceRplGlIndependentStats gives the other source.
        /// </summary>
        public byte FlowTimePerformanceRplCprScores => GuidelineDependentScores.FlowTimePerformance ;
        public byte CompDepthStrokeLengthScoreReduction => GuidelineDependentScores.CompDepthStrokeLengthScoreReduction; 
        public byte CompDeepDepthScoreReduction => GuidelineDependentScores.CompDeepDepthScoreReduction ;
        public byte CompSetScoreReduction => GuidelineDependentScores.CompSetScoreReduction ;

        public byte FlowTimeScoreReduction => GuidelineDependentScores.FlowTimeScoreReduction ;
        public byte CprScore => GuidelineDependentScores.CprScore ;
        /// <summary>
        /// This is the one boolean pass-through; like the rest, it is read from the scores reply on
        /// each access.
        /// </summary>
        public bool IsScoringModeAed => GuidelineDependentScores.IsScoringModeAed;
        public byte PreVentsTooFewScoreReduction =>GuidelineDependentScores.PreVentsTooFewScoreReduction ;
        public byte PreVentsTooManyScoreReduction => GuidelineDependentScores.PreVentsTooManyScoreReduction;

        public byte InflationTimeFastScoreReduction => GuidelineDependentScores.InflationTimeFastScoreReduction;
        public byte InflationTimeSlowScoreReduction => GuidelineDependentScores.InflationTimeSlowScoreReduction;
        public byte VentsPerMinuteLowScoreReduction => GuidelineDependentScores.VentsPerMinuteLowScoreReduction;
        public byte VentsPerMinuteHighScoreReduction => GuidelineDependentScores.VentsPerMinuteHighScoreReduction;

    }
}
