// Stand-in for the BepInEx mod loader: plugin attributes, base class and config file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;

        public BepInPlugin(string guid, string name, string version) => GUID = guid;
    }

    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public readonly ConfigFile Config;

        /// <summary>
        /// Resolves the config path against the working directory, unlike BepInEx, which places it
        /// under its own config folder.
        /// </summary>
        protected BaseUnityPlugin() => Config = new ConfigFile($"BepInEx/config/{GetType().GetCustomAttribute<BepInPlugin>().GUID}.cfg");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public readonly string ConfigFilePath;
        private readonly Dictionary<string, Action<string>> _setters = new();
        private string _text = "";

        public ConfigFile(string path)
        {
            ConfigFilePath = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.AppendAllText(ConfigFilePath, "");
        }

        // The file's value wins; writes the file for hand edits.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            // A second Bind of the same key makes a new entry and appends another block, where
            // BepInEx returns the entry already bound.
            _setters[key] = text => entry.Value = (T)Convert.ChangeType(text, typeof(T));
            Reload();
            _text += $"[{section}]\n## {description.Description}\n{key} = {entry.Value}\n\n";
            File.WriteAllText(ConfigFilePath, _text);
            return entry;
        }

        // By key alone: the plugin has one section.
        public void Reload()
        {
            foreach (var line in File.ReadAllLines(ConfigFilePath))
            {
                var pair = line.Split('=', 2);
                if (pair.Length == 2 && _setters.TryGetValue(pair[0].Trim(), out var set)) set(pair[1].Trim());
            }
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigDescription
    {
        public readonly string Description;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags) =>
            Description = description;
    }

    // Not enforced, to keep the stand-in plain.
    public class AcceptableValueBase
    {
    }

    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        public AcceptableValueRange(T min, T max)
        {
        }
    }
}
