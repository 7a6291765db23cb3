using JsonEvents.CPREvents;
using JsonEvents.CPREvents.DataModel;
using JsonEvents.CPREvents.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SkillReporter.Tests.JsonEvents
{
    /// <summary>
    /// The JSON uses snake-case names. Sections that were never set, such as dfu_info, are left
    /// out. FromJson must read back what ToJson wrote.
    /// </summary>
    public class EventSerialisationTests
    {
        [Fact]
        public void ManikinConnectionEventSerialisesItsFieldsAndOmitsUnsetSections()
        {
            var common = new EventCommonProperties { ApplicationSessionId = "session-7", ApplicationSerialNumber = "APP-1" };
            var ev = new Event(common, EventType.ManikinConnection);
            ev.Data.ManikinInfo = new ManikinInfo { ManikinName = "Little Anne 3", ManikinSerialNumber = "181200123", ManikinType = "Little_Anne_QCPR" };

            var json = JObject.Parse(ev.ToJson());

            Assert.Equal("manikin_connection", (string)json["event_type"]);
            Assert.Equal(Constants.EVENT_DATA_SCHEMA, (string)json["event_data_schema"]);
            Assert.Equal("session-7", (string)json["application_session_id"]);
            // The device id comes from Android.Phone.AndroidId, not from the common properties.
            Assert.Equal(Android.Phone.AndroidId, (string)json["device_id"]);
            Assert.Equal("181200123", (string)json["data"]["manikin_info"]["manikin_serial_number"]);
            Assert.False(((JObject)json["data"]).ContainsKey("dfu_info"));
            Assert.Equal("181200123", Event.FromJson(ev.ToJson()).Data.ManikinInfo.ManikinSerialNumber);
        }
    }
}
