using System.Collections.Generic;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.Events;

namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.Events
{
    /// <summary>
    /// Each list is null until assigned. Items are typed by marker interface, so reading their
    /// fields needs a cast.
    /// </summary>
    public class Events
    {
        public List<ICompressionEvent> CompressionEvents { get; set; }
        public List<IVentilationEvent> VentilationEvents { get; set; }
        public List<IInactivityEvent> InactivityEvents { get; set; }
    }

    public class CompressionEvent : ICompressionEvent
    {
        public int CompressionRate { get; set; }
        public int HandPosition { get; set; }
        public bool IncompleteRelease { get; set; }
        public double MaxCompressionDepth { get; set; }
        public double ReleaseDepth { get; set; }
        /// <summary>
        /// Times are longs with no unit stated in this file.
        /// </summary>
        public long StartTime { get; set; }
        public long TimeToPeak { get; set; }
        public long TimeToStop { get; set; }
        /// <summary>
        /// A string, not the EventType enum of the analytics models.
        /// </summary>
        public string EventType { get; set; }
    }

    public class VentilationEvent : IVentilationEvent
    {
        public long InflationTime { get; set; }
        public int PeakVolume { get; set; }
        public long StartTime { get; set; }
        public int VentilationRate { get; set; }
        public string EventType { get; set; }
    }

    public class InactivityEvent : IInactivityEvent
    {
        public long CompressionInactivityTime { get; set; }
        public long StartTime { get; set; }
        public string EventType { get; set; }
    }
}
