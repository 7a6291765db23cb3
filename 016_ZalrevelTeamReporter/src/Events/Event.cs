using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Event;

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events.Abstraction
{
    /// <summary>
    /// A session event on one time line: what it was, when it started and how long it took, in
    /// milliseconds.
    /// </summary>
    public interface IEvent
    {
        EventType EventType { get; }
        long StartTime { get; }
        long Duration { get; }
        long EndTime { get; }
    }
}

namespace Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events
{
    using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events.Abstraction;

    public class Event : IEvent
    {
        public EventType EventType { get; set; }
        public long StartTime { get; set; }
        public long Duration { get; set; }
        public long EndTime => StartTime + Duration;
    }
}
