/*
 * Stand-in for BepInEx, the game's mod loader: the members that Lilac Skins calls, plus the
 * loader's part, Chainloader.Load, which creates a plug-in and calls its Awake as Unity does.
 */
using System;
using System.IO;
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

        /// <summary>
        /// This stub drops the version argument, while the attribute in BepInEx keeps it as its
        /// Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both arguments are ignored here, so no dependency is checked, while the attribute in
        /// BepInEx keeps the GUID and flags for the loader to resolve.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
        public PluginInfo Info { get; private set; }

        internal void Start(string pluginFolder, string configFolder) {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(configFolder, meta.GUID + ".cfg"));
            Info = new PluginInfo { Location = Path.Combine(pluginFolder, Path.GetFileName(GetType().Assembly.Location)) };
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(this, null);
        }
    }

    public static class Chainloader
    {
        // The loader's call: creates the plug-in T for the given folders and calls its Awake.
        public static T Load<T>(string pluginFolder, string configFolder) where T : BaseUnityPlugin, new() {
            var plugin = new T();
            plugin.Start(Path.GetFullPath(pluginFolder), Path.GetFullPath(configFolder));
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName) { source = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine("[" + level + ": " + source + "] " + data);
    }
}
