namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Event
{
    /// <summary>
    /// Kind of a session event; Start marks what happens before the first compression set.
    /// </summary>
    public enum EventType
    {
        Start,
        Compression,
        Ventilation,
        Inactivity,
        Shock
    }
}

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Transition
{
    /// <summary>
    /// What filled a pause between two compression sets.
    /// </summary>
    public enum TransitionType
    {
        ActiveSetTransition,
        VasTransition,
        InactivityTransition,
        ShockTransition
    }
}

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Hints
{
    /// <summary>
    /// Advice drawn from a score.
    /// </summary>
    public enum HintType
    {
        UnknownHint,
        Good,
        CompressDeeper,
        CompressionTooDeep,
        IncompleteRelease,
        LowCompressionRate,
        CompressionRateHigh,
        WrongHandPosition,
        CompressionCycles,
        FlowFraction,
        VentilationVolumeTooLittle,
        VentilationVolumeTooMuch,
        VentilationRateLow,
        VentilationRateHigh,
        VentilationCycles,
        PreVentsTooFewScoreReduction,
        PreVentsTooManyScoreReduction,
        SlowInflationTime,
        FastInflationTime
    }
}
