// Stand-in for the BepInEx plug-in loader: the plug-in attribute, its base class, its logger and its
// settings file, with only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string Guid { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    /// <summary>
    /// Gives the plug-in its settings file, BepInEx/config/GUID.cfg under the current folder, and a
    /// logger under its name.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.Guid + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each message as one console line with its level and the source's name.
    /// </summary>
    public sealed class ManualLogSource(string name)
    {
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine("[" + level + ": " + name + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A settings file of [Section] headers and Key = Value lines. Bind takes an entry's value from
    /// the file when it holds one, then writes the file anew with every entry bound so far, so that
    /// the user finds each one there to edit.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _fileValues = new Dictionary<string, string>();
        private readonly List<string> _lines = new List<string>();
        private string _lastSection;

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]")) section = text.Substring(1, text.Length - 2);
                else if (equals > 0 && !text.StartsWith("#")) _fileValues[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Bools, floats in invariant culture and enum names are read and written by their type's
        /// converter.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            T value = _fileValues.TryGetValue(section + "\n" + key, out string text) ? (T)converter.ConvertFromInvariantString(text) : defaultValue;
            if (configDescription.AcceptableValues is AcceptableValueRange<T> range) value = range.Clamp(value);

            if (section != _lastSection) _lines.AddRange(new[] { "", "[" + section + "]" });
            _lastSection = section;
            _lines.AddRange(new[] { "# " + configDescription.Description, key + " = " + converter.ConvertToInvariantString(value) });
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _lines);
            return new ConfigEntry<T>(value);
        }
    }

    public sealed class ConfigEntry<T>(T value)
    {
        public T Value { get; } = value;
    }

    public sealed class ConfigDescription(string description, object acceptableValues = null)
    {
        public string Description { get; } = description;
        public object AcceptableValues { get; } = acceptableValues;
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue)
    {
        /// <summary>
        /// A value outside the range becomes the nearer bound.
        /// </summary>
        public T Clamp(T value)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            return comparer.Compare(value, minValue) < 0 ? minValue : comparer.Compare(value, maxValue) > 0 ? maxValue : value;
        }
    }
}
