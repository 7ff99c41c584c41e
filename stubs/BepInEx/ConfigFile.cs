// Stand-in for BepInEx's configuration: a file of [Section] and "Key = value" lines, read when the
// ConfigFile is made and written after each bind and each change of a value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public string ConfigFilePath { get; }
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Read();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // Answers the entry already bound under the section and key, else a new one holding the
        // saved value, or the default when the file has none or can't be read as T.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntryBase bound = entries.Find(e => e.Section == section && e.Key == key);
            if (bound != null) return (ConfigEntry<T>)bound;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (saved.TryGetValue((section, key), out string text))
            {
                try { entry.Value = (T)FromText(text, typeof(T)); }
                catch (FormatException) { }
            }
            entries.Add(entry);
            // Each save rewrites the file from the bound entries only, so keys read from the file
            // but never bound are dropped; BepInEx keeps such orphaned entries and writes them
            // back out.
            Save();
            return entry;
        }

        private void Save()
        {
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            using StreamWriter writer = new StreamWriter(ConfigFilePath);
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    writer.WriteLine();
                    // Each entry gets only its description line before its value, where BepInEx
                    // also writes comment lines giving the setting's type and default value.
                    writer.WriteLine($"## {entry.Description.Description}");
                    writer.WriteLine($"{entry.Key} = {ToText(entry.BoxedValue)}");
                }
                writer.WriteLine();
            }
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int split = line.IndexOf('=');
                    saved[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                }
            }
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (entries.Contains(entry)) Save();
        }

        /// <summary>
        /// A bool is written as "True" or "False" here, while BepInEx's converter writes it in
        /// lower case.
        /// </summary>
        private static string ToText(object value) =>
            value is KeyboardShortcut shortcut ? shortcut.Serialize() : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static object FromText(string text, Type type) =>
            type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description)
        {
            value = Clamp(defaultValue);
        }

        public override object BoxedValue => value;

        // A value outside the acceptable range is clamped into it; a change is announced and saved.
        public T Value
        {
            get => value;
            set
            {
                T clamped = Clamp(value);
                if (Equals(clamped, this.value)) return;
                this.value = clamped;
                ConfigFile.OnSettingChanged(this);
            }
        }

        private T Clamp(T v) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        /// <summary>
        /// Any pair of bounds is accepted here, unlike BepInEx, which throws ArgumentException when
        /// the minimum is not below the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    // A main key and its modifiers, kept in the file as "T + LeftControl".
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] modifiers;

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modifiers ?? new KeyCode[0];

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers;
        }

        // Held now: the main key and every modifier.
        public bool IsPressed() => Input.GetKey(MainKey) && Modifiers.All(Input.GetKey);

        // Pressed in this frame, with every modifier held.
        public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public string Serialize() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        /// <summary>
        /// A name that is not a KeyCode throws FormatException in this stub, where BepInEx logs the
        /// failure and returns an empty shortcut.
        /// </summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            try
            {
                KeyCode[] keys = str.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
                return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            catch (ArgumentException) { throw new FormatException(str); }
        }
    }
}
