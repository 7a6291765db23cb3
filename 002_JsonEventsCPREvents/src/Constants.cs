/*
 * Holds the schema version that EventCommonProperties falls back to.
 */
namespace JsonEvents.CPREvents
{
    public static class Constants
    {
        public static string EVENT_DATA_SCHEMA = "2.0.0";
    }
}
