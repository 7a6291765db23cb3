using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Zalrevel.Events.Models.Base;

namespace Zalrevel.Events.Models.Helpers
{
    /// <summary>
    /// Writes an event as JSON with snake_case names and enums as their names; unset values are
    /// left out.
    /// </summary>
    public static class Serialize<T> where T : class
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string ToJson(Event<T> model) => JsonConvert.SerializeObject(model, Settings);
    }
}
