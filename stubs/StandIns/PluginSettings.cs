// Stand-in for Xam.Plugins.Settings (not served by NuGet here): a real key/value store kept in
// settings.json in the folder that TALSALIA_SETTINGS_DIR names, by default the user's local
// application-data folder; each call looks at the variable, so a test or a run can use its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        string loadedFrom;
        Dictionary<string, string> values;

        /// <summary>
        /// The file is read again only when its path changes, so edits made to settings.json by
        /// another process meanwhile are not seen, unlike the platform preferences the real plugin
        /// reads.
        /// </summary>
        Dictionary<string, string> Values(out string file)
        {
            file = Path.Combine(StandIns.Phone.AppFolder, "settings.json");
            if (file != loadedFrom)
            {
                values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                loadedFrom = file;
            }
            return values;
        }

        string Read(string key)
        {
            lock (this) return Values(out _).TryGetValue(key, out string v) ? v : null;
        }

        bool Write(string key, string value)
        {
            lock (this)
            {
                var all = Values(out string file);
                all[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(all, Formatting.Indented));
                return true;
            }
        }

        /// <summary>
        /// The fileName argument of every overload is ignored and all keys share one settings.json,
        /// whereas the real plugin keeps a separate store per fileName.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Read(key) ?? defaultValue;
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Read(key) is string v ? bool.Parse(v) : defaultValue;
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Read(key) is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Write(key, value);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Write(key, value.ToString());
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Write(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
