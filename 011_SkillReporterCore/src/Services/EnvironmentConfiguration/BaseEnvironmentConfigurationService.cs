/*
 * Keeps a configuration object stored as JSON in Xamarin.Essentials Preferences under the key
 * "Configuration", and seeds it from a JSON file embedded in the assembly. The constructor loads
 * the embedded file only when nothing is stored yet, while SetDefault always reloads it,
 * overwriting the stored value. Subclasses pick the file through ConfigurationJsonName.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using SkillReporter.Core.Models;
using Xamarin.Essentials;

namespace SkillReporter.Core.Services.EnvironmentConfiguration
{
    public abstract class BaseEnvironmentConfigurationService : IEnvironmentConfigurationService
    {
        public abstract string ConfigurationJsonName { get; }

        /// <summary>
        /// Each read deserializes a new object, so edits to the returned instance are not saved;
        /// empty or whitespace JSON yields null.
        /// </summary>
        public ConfigurationSetting Configuration
        {
            get
            {
                var json = Preferences.Get("Configuration", string.Empty);
                return !string.IsNullOrWhiteSpace(json)
                    ? JsonConvert.DeserializeObject<ConfigurationSetting>(json)
                    : null;
            }
            private set => Preferences.Set("Configuration", value != null ? JsonConvert.SerializeObject(value) : null);
        }

        public BaseEnvironmentConfigurationService()
        {
            Init();
        }
        
        public void SetDefault()
        {
            LoadConfig();
        }

        private void Init()
        {
            if (Configuration != null)
            {
                return;
            }

            LoadConfig();
        }

        private void LoadConfig(string configurationFileName = null)
        {
            var name = string.IsNullOrEmpty(configurationFileName)
                ? ConfigurationJsonName
                : configurationFileName;
            var assembly = IntrospectionExtensions.GetTypeInfo(typeof(ConfigurationSetting)).Assembly;
            // The resource name is the namespace prefix plus the file name, so "dev.json" resolves
            // to "SkillReporter.Core.Configurations.dev.json".
            var file = assembly.GetManifestResourceStream("SkillReporter.Core.Configurations." + name);
            // If the resource is missing, any stored configuration stays as it is.
            if (file == null)
            {
                return;
            }

            using (var reader = new StreamReader(file))
            {
                var json = reader.ReadToEnd();
                Configuration = JsonConvert.DeserializeObject<ConfigurationSetting>(json);
            }
        }
    }
}
