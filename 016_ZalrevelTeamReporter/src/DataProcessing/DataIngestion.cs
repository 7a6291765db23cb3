using System.Collections.Generic;
using System.Linq;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Event;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Hints;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Transition;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events.Abstraction;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Abstractions;

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.DataProcessing
{
    public interface IDataIngestion
    {
        IEnumerable<IEvent> GetListOfEventsFromCprEvents(IEnumerable<ICompressionEvent> compressions, IEnumerable<IVentilationEvent> ventilations,
            IEnumerable<ICompressionInactivity> inactivities, IEnumerable<IShockDeliveredEvent> shocks);

        List<Cycle> GetCycles(IEnumerable<IEvent> events, EventType splitType);

        List<ITransition> FindTransitionsFromCycles(IEnumerable<Cycle> cycles);
    }

    /// <summary>
    /// A run of events of one kind. FollowedBy is the kind of the run that ended it, or null when
    /// a pause ended it or it is the last run.
    /// </summary>
    public class Cycle
    {
        public EventType EventType { get; set; }
        public EventType? FollowedBy { get; set; }
        public List<IEvent> Events { get; } = new List<IEvent>();
        public long StartTime => Events.First().StartTime;
        public long EndTime => Events.Max(e => e.EndTime);
    }

    /// <summary>
    /// Turns the manikin's events into one time line and finds the sets of compressions in it.
    /// </summary>
    public class DataIngestion : IDataIngestion
    {
        /// <summary>
        /// A gap at least this long between two compressions is a pause.
        /// </summary>
        public const long PauseThresholdMs = 1000;

        public static DataIngestion Default { get; } = new DataIngestion();

        /// <summary>
        /// All events ordered by start time; a missing list counts as empty.
        /// </summary>
        public IEnumerable<IEvent> GetListOfEventsFromCprEvents(IEnumerable<ICompressionEvent> compressions, IEnumerable<IVentilationEvent> ventilations,
            IEnumerable<ICompressionInactivity> inactivities, IEnumerable<IShockDeliveredEvent> shocks)
        {
            return (compressions ?? Enumerable.Empty<ICompressionEvent>()).Select(c => new Event { EventType = EventType.Compression, StartTime = c.StartTime, Duration = c.TimeToStop })
                .Concat((ventilations ?? Enumerable.Empty<IVentilationEvent>()).Select(v => new Event { EventType = EventType.Ventilation, StartTime = v.StartTime, Duration = v.InflationTime }))
                .Concat((inactivities ?? Enumerable.Empty<ICompressionInactivity>()).Select(i => new Event { EventType = EventType.Inactivity, StartTime = i.StartTime, Duration = i.InactivityDuration }))
                .Concat((shocks ?? Enumerable.Empty<IShockDeliveredEvent>()).Select(s => new Event { EventType = EventType.Shock, StartTime = s.StartTime, Duration = s.PeriShock }))
                .OrderBy(e => e.StartTime)
                .ToList();
        }

        /// <summary>
        /// Splits the compressions and the events of splitType into runs of one kind. A run of
        /// compressions also ends at a pause. A first run that is not compressions is the Start.
        /// </summary>
        public List<Cycle> GetCycles(IEnumerable<IEvent> events, EventType splitType)
        {
            var cycles = new List<Cycle>();
            Cycle current = null;

            foreach (var item in events.Where(e => e.EventType == EventType.Compression || e.EventType == splitType).OrderBy(e => e.StartTime))
            {
                var pause = current != null && item.EventType == EventType.Compression && current.EventType == EventType.Compression
                    && item.StartTime - current.EndTime >= PauseThresholdMs;

                var currentKind = current?.EventType == EventType.Start ? splitType : current?.EventType;
                if (current == null || item.EventType != currentKind || pause)
                {
                    if (current != null && !pause)
                        current.FollowedBy = item.EventType;

                    current = new Cycle { EventType = cycles.Count == 0 && item.EventType != EventType.Compression ? EventType.Start : item.EventType };
                    cycles.Add(current);
                }

                current.Events.Add(item);
            }

            return cycles;
        }

        /// <summary>
        /// The pauses between neighbouring cycles, named after what ended the earlier one.
        /// </summary>
        public List<ITransition> FindTransitionsFromCycles(IEnumerable<Cycle> cycles)
        {
            var ordered = (cycles ?? Enumerable.Empty<Cycle>()).OrderBy(c => c.StartTime).ToList();

            return ordered.Zip(ordered.Skip(1), (previous, next) => (ITransition)new Transition
            {
                StartTransitionTimeStamp = previous.EndTime,
                TransitionDuration = next.StartTime - previous.EndTime,
                TransitionType = previous.FollowedBy switch
                {
                    EventType.Ventilation => TransitionType.VasTransition,
                    EventType.Inactivity => TransitionType.InactivityTransition,
                    EventType.Shock => TransitionType.ShockTransition,
                    _ => TransitionType.ActiveSetTransition
                }
            }).ToList();
        }

        /// <summary>
        /// One hint per fault with the points it took off, largest first.
        /// </summary>
        public IEnumerable<KeyValuePair<HintType, double>> GetImprovementHint(IScore score)
        {
            if (score == null)
                return Enumerable.Empty<KeyValuePair<HintType, double>>();

            return new[]
            {
                Hint(HintType.FlowFraction, score.FlowFractionScoreReduction),
                Hint(HintType.CompressDeeper, score.CompressionDepthScoreReduction),
                Hint(HintType.CompressionTooDeep, score.CompressionDeepDepthScoreReduction),
                Hint(HintType.IncompleteRelease, score.CompressionReleaseScoreReduction),
                Hint(HintType.LowCompressionRate, score.CompressionRateLowScoreReduction),
                Hint(HintType.CompressionRateHigh, score.CompressionRateHighScoreReduction),
                Hint(HintType.WrongHandPosition, score.CompressionHandPositionScoreReduction),
                Hint(HintType.CompressionCycles, score.CompressionCyclesScoreReduction),
                Hint(HintType.VentilationVolumeTooLittle, score.VentilationShallowScoreReduction),
                Hint(HintType.VentilationVolumeTooMuch, score.VentilationExcessiveScoreReduction),
                Hint(HintType.VentilationRateLow, score.VentilationRateLowScoreReduction),
                Hint(HintType.VentilationRateHigh, score.VentilationRateHighScoreReduction),
                Hint(HintType.VentilationCycles, score.VentilationCyclesScoreReduction),
                Hint(HintType.PreVentsTooFewScoreReduction, score.VentilationTooFewPreVentsScoreReduction),
                Hint(HintType.PreVentsTooManyScoreReduction, score.VentilationTooManyPreVentsScoreReduction),
                Hint(HintType.SlowInflationTime, score.SlowInflationTimeScoreReduction),
                Hint(HintType.FastInflationTime, score.FastInflationTimeScoreReduction)
            }.OrderByDescending(hint => hint.Value).ToList();
        }

        private static KeyValuePair<HintType, double> Hint(HintType type, int reduction) => new KeyValuePair<HintType, double>(type, reduction);
    }
}
