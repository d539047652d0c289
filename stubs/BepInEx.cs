// Small working replacement of BepInEx: the plug-in attributes, the .cfg file and the console log.
// The real loader is not served here; this holds only the members that the plug-in and the
// SOD.Common replacement call.
using System;
using System.Collections.Generic;
using System.IO;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string guid, DependencyFlags flags)
        {
            DependencyGUID = guid;
            Flags = flags;
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A .cfg file of "[Section]" headers and "Key = value" lines, each key with a
    /// "## description" line above it.</summary>
    public class ConfigFile
    {
        private sealed class Entry
        {
            internal string Value;
            internal string Description;
        }

        private readonly SortedDictionary<string, SortedDictionary<string, Entry>> sections = new(StringComparer.Ordinal);

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (!File.Exists(ConfigFilePath))
                return;

            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('='))
                {
                    int split = line.IndexOf('=');
                    Section(section)[line.Substring(0, split).Trim()] = new Entry { Value = line.Substring(split + 1).Trim() };
                }
            }
        }

        private SortedDictionary<string, Entry> Section(string name)
        {
            if (!sections.TryGetValue(name, out SortedDictionary<string, Entry> keys))
                sections[name] = keys = new SortedDictionary<string, Entry>(StringComparer.Ordinal);
            return keys;
        }

        /// <summary>The entry's value; a missing entry is added with the default and written.</summary>
        public string Bind(string section, string key, string defaultValue, string description)
        {
            // Bind here works on strings and returns the value itself; BepInEx's ConfigFile.Bind
            // is generic over the setting type and returns a ConfigEntry<T> whose Value is read
            // later.
            SortedDictionary<string, Entry> keys = Section(section);
            if (keys.TryGetValue(key, out Entry entry))
            {
                entry.Description = description;
                return entry.Value;
            }
            keys[key] = new Entry { Value = defaultValue, Description = description };
            Save();
            return defaultValue;
        }

        public void Set(string section, string key, string value)
        {
            SortedDictionary<string, Entry> keys = Section(section);
            if (keys.TryGetValue(key, out Entry entry)) entry.Value = value;
            else keys[key] = new Entry { Value = value };
            Save();
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in sections)
            {
                lines.Add($"[{section.Key}]");
                foreach (var key in section.Value)
                {
                    lines.Add("");
                    if (!string.IsNullOrEmpty(key.Value.Description))
                        lines.Add("## " + key.Value.Description);
                    lines.Add($"{key.Key} = {key.Value.Value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints "[Level:source] text" to the console.</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        /// <summary>
        /// This writes straight to the console; in BepInEx a ManualLogSource passes each message to
        /// the registered log listeners, which decide where it goes.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}
