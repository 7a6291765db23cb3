/*
 * Values that the two-argument Event constructor copies onto each event; the schema defaults to
 * Constants.EVENT_DATA_SCHEMA.
 */
namespace JsonEvents.CPREvents.DataModel
{
    public class EventCommonProperties
    {
        public string ApplicationSessionId { get; set; }

        public string ApplicationSerialNumber { get; set; }

        public string EventDataSchema { get; set; } = CPREvents.Constants.EVENT_DATA_SCHEMA;
    }
}
