// Stand-in for the Jotunn library: log, events, network attribute, config watcher.
using System;
using System.IO;
using System.Threading;
using BepInEx.Configuration;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        /// <summary>
        /// Writes straight to the console, where the tests read it, whereas Jotunn logs through
        /// BepInEx's log sources.
        /// </summary>
        public static void LogInfo(object data) => Console.WriteLine("[Info] " + data);

        public static void LogWarning(object data) => Console.WriteLine("[Warning] " + data);
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }
}

// The plugin imports these and uses none of their types.
namespace Jotunn.Entities
{
    internal class Placeholder
    {
    }
}

namespace Jotunn.Extensions
{
    internal class Placeholder
    {
    }
}

// The real library raises these itself.
namespace Jotunn.Managers
{
    public static class PrefabManager
    {
        public static event Action OnPrefabsRegistered;

        public static void Raise() => OnPrefabsRegistered?.Invoke();
    }

    public static class SynchronizationManager
    {
        public static event EventHandler OnConfigurationSynchronized;

        public static void Raise() => OnConfigurationSynchronized?.Invoke(null, EventArgs.Empty);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are dropped here, while Jotunn keeps them to check versions against
        /// connecting peers.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness)
        {
        }
    }

    public class ConfigFileWatcher
    {
        // Kept so the watcher lives on.
        private readonly FileSystemWatcher _watcher;
        private readonly Timer _timer;

        public ConfigFileWatcher(ConfigFile config, long reloadDelay)
        {
            _timer = new Timer(_ => config.Reload());
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(config.ConfigFilePath), Path.GetFileName(config.ConfigFilePath));
            // Each event restarts the delay: one reload a burst.
            FileSystemEventHandler changed = (_, _) => _timer.Change(reloadDelay, Timeout.Infinite);
            _watcher.Changed += changed;
            _watcher.Created += changed;
            _watcher.Renamed += changed.Invoke;
            _watcher.EnableRaisingEvents = true;
        }
    }
}
