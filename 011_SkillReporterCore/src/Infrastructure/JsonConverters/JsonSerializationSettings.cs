using Newtonsoft.Json;

namespace SkillReporter.Core.Infrastructure.JsonConverters
{
    /// <summary>
    /// Each getter returns new settings, so a caller may change its copy freely.
    /// </summary>
    public static class JsonSerializationSettings
    {
        /// <summary>
        /// Values held under an interface carry their type name, so chart points and areas are
        /// read back as the classes they were.
        /// </summary>
        public static JsonSerializerSettings DefaultJsonSettings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static JsonSerializerSettings JsonSettingsAllNameHandling => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
    }
}
