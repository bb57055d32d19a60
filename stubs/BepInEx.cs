// Stand-in for BepInEx, the plugin loader: the plugin attribute and base class, a config file of
// sections and keys, a log source printing to standard output, and a chainloader. Not BepInEx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public static class Paths
    {
        /// <summary>
        /// This is under the working directory here, whereas BepInEx places its config folder under
        /// the game's root folder.
        /// </summary>
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Puts every [BepInPlugin] type of the assembly onto one new object.</summary>
        public static GameObject LoadPlugins(Assembly assembly)
        {
            var manager = new GameObject("BepInEx_Manager");
            foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
            return manager;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// This writes straight to standard output, where BepInEx routes messages through its
        /// registered log listeners.
        /// </summary>
        private void Log(string level, object data) => System.Console.WriteLine($"[{level,-7}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string Describe();
    }

    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;

        internal override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        internal override string Describe() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public struct KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        public KeyCode MainKey { get; } = mainKey;
        public IEnumerable<KeyCode> Modifiers { get; } = modifiers ?? [];

        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        public static KeyboardShortcut Deserialize(string text)
        {
            // An unknown key name throws here, while BepInEx's Deserialize catches the error and
            // returns an empty shortcut.
            KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        internal ConfigEntry(T value, ConfigDescription description)
        {
            Description = description;
            Value = value;
        }

        public ConfigDescription Description { get; }

        public T Value
        {
            get => _value;
            // Setting the value only clamps it. BepInEx also raises SettingChanged and may save
            // the file.
            set => _value = Description.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
        }
    }

    /// <summary>
    /// <c>[Section]</c> and <c>Key = value</c> lines. Read when the file is there; a missing file
    /// is written with every entry as it is bound.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly bool _existed;
        private readonly Dictionary<string, string> _read = [];
        private readonly StringBuilder _written = new();
        private string _lastSection;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            _existed = File.Exists(configPath);
            if (!_existed) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
                    _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Each call makes a new entry, even for a key already bound, where BepInEx returns the
            // existing one.
            T value = _read.TryGetValue(section + "." + key, out string text) ? Parse<T>(text) : defaultValue;
            var entry = new ConfigEntry<T>(value, configDescription);
            if (!_existed) Write(section, key, defaultValue, configDescription);
            return entry;
        }

        private static T Parse<T>(string text) => typeof(T) == typeof(KeyboardShortcut)
            ? (T)(object)KeyboardShortcut.Deserialize(text)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        private void Write<T>(string section, string key, T value, ConfigDescription description)
        {
            if (section != _lastSection) _written.Append('[').Append(section).Append("]\n\n");
            _lastSection = section;
            _written.Append("## ").Append(description.Description).Append('\n');
            if (description.AcceptableValues != null) _written.Append(description.AcceptableValues.Describe()).Append('\n');
            _written.Append(key).Append(" = ").Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append("\n\n");
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, _written.ToString());
        }
    }
}
