/*
 * Stand-in for the Xam.Plugins.Settings package, which is not served here. It offers the members
 * the app calls: CrossSettings.Current with GetValueOrDefault and AddOrUpdateValue for strings and
 * booleans. Values are kept in an XML file so they survive a restart; the environment variable
 * PLUGIN_SETTINGS_FILE may name that file, otherwise it lies in the user's local application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        readonly object gate = new object();

        static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings", "settings.xml");
                return path;
            }
        }

        // The file is read on every call, so a value written by an earlier run (or another
        // instance) is seen at once.
        Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return XDocument.Load(path).Root.Elements("value")
                .ToDictionary(x => (string)x.Attribute("key"), x => x.Value);
        }

        void Save(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                new XDocument(new XElement("settings",
                    values.Select(x => new XElement("value", new XAttribute("key", x.Key), x.Value)))).Save(path);
            }
        }

        string Read(string key)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue) => Read(key) ?? defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            var value = Read(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            Save(key, value ?? "");
            return true;
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            Save(key, value.ToString());
            return true;
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}
