// Stand-in for BepInEx, the plugin loader, which cannot be had here: only the members that the
// plugin and its host call. A plugin's settings live in BepInEx/config/GUID.cfg below the working
// directory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub, while BepInEx parses it and exposes it as
        /// a Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here, so nothing checks that the dependency is loaded, unlike
        /// BepInEx, which skips a plugin whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The file sits under the working directory here, while BepInEx puts it in its own
            // config folder under the game's root.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_source;

        public ManualLogSource(string sourceName) => m_source = sourceName;

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + m_source + "] " + data);

        public void LogWarning(object data) => Console.WriteLine("[Warning:" + m_source + "] " + data);

        public void LogError(object data) => Console.WriteLine("[Error  :" + m_source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T m_min;
        private readonly T m_max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            m_min = minValue;
            m_max = maxValue;
        }

        public override object Clamp(object value)
        {
            T v = (T)value;
            return v.CompareTo(m_min) < 0 ? m_min : v.CompareTo(m_max) > 0 ? m_max : v;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        internal string Section { get; }
        internal string Key { get; }
        public ConfigDescription Description { get; }

        /// <summary>
        /// Takes a value kept inside the entry's range without telling anyone.
        /// </summary>
        internal abstract bool SetSilently(object value);

        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, ConfigDescription description)
            : base(section, key, description)
        {
            m_file = file;
            SetSilently(value);
        }

        public T Value
        {
            get { return m_value; }
            set
            {
                if (SetSilently(value))
                {
                    // Only the file's SettingChanged is raised here, while BepInEx also raises the
                    // entry's own SettingChanged event.
                    m_file.Changed(this);
                }
            }
        }

        internal override string Text => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(m_value);

        internal override bool SetSilently(object value)
        {
            T kept = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : (T)value;
            if (Equals(kept, m_value))
            {
                return false;
            }
            m_value = kept;
            return true;
        }
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;

        public ConfigEntryBase ChangedSetting { get; }
    }

    /// <summary>
    /// Read when made, written with every entry bound or set. Values in the file that are not
    /// bound yet are kept and written too.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> m_read = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            string section = "";
            foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
            {
                string text = line.Trim();
                int eq = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && eq > 0)
                {
                    m_read[(section, text.Substring(0, eq).Trim())] = text.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntryBase bound = Find(section, key);
            if (bound != null)
            {
                return (ConfigEntry<T>)bound;
            }
            // Text the converter cannot read throws here, while BepInEx logs a warning and keeps
            // the default.
            T value = m_read.TryGetValue((section, key), out string text)
                ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text)
                : defaultValue;
            var entry = new ConfigEntry<T>(this, section, key, value, configDescription);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        internal ConfigEntryBase Find(string section, string key) => m_entries.Find(e => e.Section == section && e.Key == key);

        internal void Changed(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        public void Save()
        {
            foreach (ConfigEntryBase entry in m_entries)
            {
                m_read[(entry.Section, entry.Key)] = entry.Text;
            }
            var lines = new List<string>();
            foreach (var section in m_read.Keys.GroupBy(k => k.Item1).OrderBy(g => g.Key))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var key in section)
                {
                    string description = Find(key.Item1, key.Item2)?.Description.Description;
                    lines.Add("");
                    if (description != null)
                    {
                        // Only the description is written here, while BepInEx also writes each
                        // setting's type, default value and accepted values as comments.
                        lines.Add("## " + description);
                    }
                    lines.Add(key.Item2 + " = " + m_read[key]);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
