/*
 * Records one completed chest compression. It is filled either through setters after the empty
 * constructor or by copying each value from a Bluetooth CompressionCompleteEvent.
 */
using Zalrevel.Ble.ServiceDefinitions.Compression;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;

namespace SkillReporter.Core.Models.Training
{
    public class CompressionEventModel : BaseEventModel, ICompressionEvent
    {
        public long TimeToPeak { get; set; }
        public long TimeToStop { get; set; }
        public double MaxCompressionDepth { get; set; }
        public int CompressionRate { get; set; }
        public bool IncompleteRelease { get; set; }
        public int HandPosition { get; set; }
        public double ReleaseDepth { get; set; }

        /// <summary>
        /// Leaves every value at its default so that object initializers or serializers can fill
        /// it.
        /// </summary>
        public CompressionEventModel() {}
        /// <summary>
        /// Copies each event value one by one; a null event throws NullReferenceException on the
        /// first read.
        /// </summary>
        public CompressionEventModel(CompressionCompleteEvent compressionCompleteEvent) 
        {
            StartTime = compressionCompleteEvent.StartTime;
            TimeToPeak = compressionCompleteEvent.TimeToPeak;
            TimeToStop = compressionCompleteEvent.TimeToStop;
            MaxCompressionDepth = compressionCompleteEvent.MaxCompressionDepth;
            CompressionRate = compressionCompleteEvent.CompressionRate;
            IncompleteRelease = compressionCompleteEvent.IncompleteRelease;
            // Cast to int, so only the numeric value of the event's hand position is kept.
            HandPosition = (int)compressionCompleteEvent.HandPosition;
            ReleaseDepth = compressionCompleteEvent.ReleaseDepth;
        }
    }
}  
