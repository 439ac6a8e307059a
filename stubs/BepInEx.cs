// Stand-in for the BepInEx 6 IL2CPP mod loader, which cannot be had here: only the members that the
// plug-in, the example and the tests use. ConfigFile reads and writes a real file; the log sources
// write to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The three arguments are dropped here, unlike BepInEx, whose attribute keeps the GUID,
        /// name and version as properties for the loader to read.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        /// <summary>
        /// BepInEx's DependencyFlags also has SoftDependency = 2; here only HardDependency exists,
        /// and the arguments are dropped.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the current folder, which plays the game's folder.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>Set once the plug-in has asked the host to unload it.</summary>
        public bool UnloadRequested { get; private set; }

        public abstract void Load();

        public virtual bool Unload()
        {
            UnloadRequested = true;
            return true;
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here changes only this object; in BepInEx the entry also raises
        /// SettingChanged and saves the file when the config saves on set.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// A file of [section] headers and "key = value" lines, each key led by its "## description".
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<(string section, string key, string value, string description)> entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            string section = "", description = "";
            if (File.Exists(path))
            {
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line.Substring(1, line.Length - 2);
                    else if (line.StartsWith("## "))
                        description = line.Substring(3);
                    else if (!line.StartsWith("#") && line.Contains('='))
                    {
                        int eq = line.IndexOf('=');
                        entries.Add((section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim(), description));
                        description = "";
                    }
                }
            }
            if (saveOnInit)
                Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var found = entries.FirstOrDefault(e => e.section == section && e.key == key);
            // A second Bind of the same key builds a new entry here, unlike BepInEx, which hands
            // back the entry it already holds.
            if (found.key != null)
                return new ConfigEntry<T> { Value = (T)Convert.ChangeType(found.value, typeof(T)) };
            string text = defaultValue is bool b ? (b ? "true" : "false") : Convert.ToString(defaultValue);
            entries.Add((section, key, text, description));
            Save();
            return new ConfigEntry<T> { Value = defaultValue };
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var writer = new StreamWriter(path);
            foreach (var group in entries.GroupBy(e => e.section))
            {
                writer.WriteLine($"[{group.Key}]");
                foreach (var e in group)
                {
                    writer.WriteLine();
                    if (e.description != "")
                        writer.WriteLine($"## {e.description}");
                    writer.WriteLine($"{e.key} = {e.value}");
                }
                writer.WriteLine();
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        private void Log(string level, string data)
        {
            if (Logger.Sources.Contains(this))
                Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
        }

        public void LogMessage(object data) => Log("Message", data.ToString());
        public void LogDebug(object data) => Log("Debug", data.ToString());
        public void LogError(object data) => Log("Error", data.ToString());
    }

    public static class Logger
    {
        /// <summary>Only a source added here reaches the log.</summary>
        public static List<ManualLogSource> Sources { get; } = new();
    }
}
