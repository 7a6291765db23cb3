using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Transition;

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Abstractions
{
    /// <summary>
    /// A pause: when it started, how long it lasted (milliseconds) and what filled it.
    /// </summary>
    public interface ITransition
    {
        long StartTransitionTimeStamp { get; }
        long TransitionDuration { get; }
        TransitionType TransitionType { get; }
    }
}

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions
{
    using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Abstractions;

    public class Transition : ITransition
    {
        public long StartTransitionTimeStamp { get; set; }
        public long TransitionDuration { get; set; }
        public TransitionType TransitionType { get; set; }
    }
}
