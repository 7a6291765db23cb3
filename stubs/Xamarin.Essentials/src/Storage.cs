// Stand-in for Xamarin.Essentials.FileSystem, Preferences and SecureStorage: the app's folders
// and key-value stores live as files under the host's app-data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The host's app-data folder: everything the app keeps on the phone lives under it.</summary>
        public static string HostFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".skillreporter");

        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(HostFolder, "files")).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(HostFolder, "cache")).FullName;
    }

    /// <summary>A JSON file of string values under the host folder, reloaded when the folder changes.</summary>
    sealed class KeyValueFile
    {
        readonly string _name;
        string _path;
        Dictionary<string, string> _values;

        internal KeyValueFile(string name) { _name = name; }

        Dictionary<string, string> Values
        {
            get
            {
                var path = Path.Combine(FileSystem.HostFolder, _name);
                if (path != _path)
                {
                    _path = path;
                    _values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        internal string Get(string key)
        {
            lock (this) return Values.TryGetValue(key, out var value) ? value : null;
        }

        internal bool Set(string key, string value)
        {
            lock (this)
            {
                var values = Values;
                var changed = value == null ? values.Remove(key) : true;
                if (value != null) values[key] = value;
                Directory.CreateDirectory(FileSystem.HostFolder);
                File.WriteAllText(_path, JsonSerializer.Serialize(values));
                return changed;
            }
        }
    }

    public static class Preferences
    {
        static readonly KeyValueFile Store = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => Store.Get(key) is string s ? bool.Parse(s) : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            Store.Get(key) is string s ? DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)) : defaultValue;

        /// <summary>A null value removes the key, as on the phone.</summary>
        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON on disk here, unlike Xamarin.Essentials, which encrypts
        /// them with the Android keystore.
        /// </summary>
        static readonly KeyValueFile Store = new KeyValueFile("secure_storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Set(key, null);
    }
}
