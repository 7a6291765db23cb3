using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.DeviceInfo;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.SessionResults;

namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator
{
    /// <summary>
    /// The session file: this object graph serialised as JSON is the file's content.
    /// </summary>
    public class SsjFileWriter
    {
        public string ApplicationName { get; set; }
        public ManikinInfo ManikinInformation { get; set; }
        public Models.Guidelines.Guidelines Guidelines { get; set; }
        public SessionInfo SessionInfo { get; set; }
        public Models.Statistics.Statistics Statistics { get; set; }
        public Score Score { get; set; }
        public AdditionalScoring AdditionalScoring { get; set; }
        public Models.Events.Events Events { get; set; }
    }
}
