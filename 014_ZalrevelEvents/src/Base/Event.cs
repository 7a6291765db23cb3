namespace Zalrevel.Events.Models.Base
{
    /// <summary>
    /// Envelope of every analytics event: who sent it, when, and its data.
    /// </summary>
    public class Event<T> where T : class
    {
        public string EventUid { get; set; }
        public long EventTimestampMs { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationNamespace { get; set; }
        public bool ApplicationOnline { get; set; }
        public string ApplicationSessionId { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationUid { get; set; }
        public string DeviceUid { get; set; }
        public T Data { get; set; }
    }
}
