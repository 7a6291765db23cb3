using System.Collections.Generic;
using System.Linq;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Abstractions;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Event;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Hints;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Transition;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events.Abstraction;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Abstractions;

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Abstractions
{
    public interface ICalculations
    {
        List<ITransition> GetAllPauses(IEnumerable<IEvent> events, bool withVentilationPauses);
    }
}

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.DataProcessing
{
    /// <summary>
    /// The most useful advice for a session and how many points it is worth.
    /// </summary>
    public class ImprovementHint
    {
        public HintType HintType { get; set; }
        public double Value { get; set; }
    }

    public class SessionCalculations : ICalculations
    {
        public static SessionCalculations Default { get; } = new SessionCalculations();

        /// <summary>
        /// Every gap of at least DataIngestion.PauseThresholdMs between two compressions, named
        /// after what happened in it (ventilations first, then a shock, then an inactivity
        /// warning). Without withVentilationPauses, gaps used for ventilations are left out.
        /// </summary>
        public List<ITransition> GetAllPauses(IEnumerable<IEvent> events, bool withVentilationPauses)
        {
            var all = events?.OrderBy(e => e.StartTime).ToList() ?? new List<IEvent>();
            var compressions = all.Where(e => e.EventType == EventType.Compression).ToList();
            var pauses = new List<ITransition>();

            for (var i = 1; i < compressions.Count; i++)
            {
                var start = compressions[i - 1].EndTime;
                var end = compressions[i].StartTime;
                if (end - start < DataIngestion.PauseThresholdMs)
                    continue;

                var inside = all.Where(e => e.StartTime >= start && e.StartTime < end).Select(e => e.EventType).ToList();
                var type = inside.Contains(EventType.Ventilation) ? TransitionType.VasTransition
                    : inside.Contains(EventType.Shock) ? TransitionType.ShockTransition
                    : inside.Contains(EventType.Inactivity) ? TransitionType.InactivityTransition
                    : TransitionType.ActiveSetTransition;

                if (type == TransitionType.VasTransition && !withVentilationPauses)
                    continue;

                pauses.Add(new Transition { StartTransitionTimeStamp = start, TransitionDuration = end - start, TransitionType = type });
            }

            return pauses;
        }

        /// <summary>
        /// The fault that cost most points above minimumReduction; Good when nothing did. A
        /// session without compressions or ventilations gets no advice.
        /// </summary>
        public ImprovementHint TipForImprovement(IScore score, IEnumerable<ICompressionEvent> compressions, IEnumerable<IVentilationEvent> ventilations,
            IEnumerable<ICompressionInactivity> inactivities, int minimumReduction)
        {
            if (score == null || !(compressions?.Any() ?? false) && !(ventilations?.Any() ?? false))
                return null;

            var hint = DataIngestion.Default.GetImprovementHint(score).FirstOrDefault(h => h.Value > minimumReduction);

            return hint.Value > minimumReduction
                ? new ImprovementHint { HintType = hint.Key, Value = hint.Value }
                : new ImprovementHint { HintType = HintType.Good };
        }
    }
}
