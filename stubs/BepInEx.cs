// Stand-in for the BepInEx mod loader, which no registry serves: only what the plug-in and the
// example call. Log lines go to standard output, and ConfigFile keeps its entries in a plain
// "[Section]" / "Key = Value" text file, where a saved value wins over the default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo { }

    /// <summary>Its config file lands at BepInEx/config/&lt;GUID&gt;.cfg under the working folder.</summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>
    /// Nothing fills PluginInfos here, unlike BepInEx, whose chainloader adds every plug-in it
    /// loads; here it holds only what callers put in.
    /// </summary>
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) { _sourceName = sourceName; }

        /// <summary>
        /// Writes straight to standard output, whereas BepInEx hands log lines to its listeners,
        /// such as the console and its log file.
        /// </summary>
        public void LogInfo(object data) => System.Console.WriteLine($"[Info   :{_sourceName}] {data}");
        public void LogDebug(object data) => System.Console.WriteLine($"[Debug  :{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        /// <summary>
        /// acceptableValues is only stored and is never applied to a bound value, whereas BepInEx
        /// clamps values into their acceptable range.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _section, _key;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value)
        {
            _file = file;
            _section = section;
            _key = key;
            _value = value;
        }

        /// <summary>Setting it saves the file.</summary>
        public T Value
        {
            get => _value;
            set { _value = value; _file.Store(_section, _key, value); }
        }
    }

    public class ConfigFile
    {
        // Section, then key, to the value as written in the file; unbound values are kept too.
        private readonly SortedDictionary<string, SortedDictionary<string, string>> _values = new SortedDictionary<string, SortedDictionary<string, string>>();
        private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;

            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) Section(section)[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            T value = defaultValue;
            if (Section(section).TryGetValue(key, out string saved))
            {
                try { value = (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            _descriptions[section + "\n" + key] = configDescription?.Description;
            Store(section, key, value);
            return new ConfigEntry<T>(this, section, key, value);
        }

        internal void Store(string section, string key, object value)
        {
            Section(section)[key] = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            Save();
        }

        private SortedDictionary<string, string> Section(string section)
        {
            if (!_values.TryGetValue(section, out var keys)) _values[section] = keys = new SortedDictionary<string, string>();
            return keys;
        }

        /// <summary>
        /// Above each entry the file gets only an optional "## " description line; BepInEx also
        /// writes comment lines for the setting type and the default value.
        /// </summary>
        private void Save()
        {
            var lines = new List<string>();
            foreach (var section in _values.Where(s => s.Value.Count > 0))
            {
                lines.Add($"[{section.Key}]");
                foreach (var entry in section.Value)
                {
                    lines.Add("");
                    if (_descriptions.TryGetValue(section.Key + "\n" + entry.Key, out string description) && description != null)
                        lines.Add("## " + description);
                    lines.Add($"{entry.Key} = {entry.Value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
