// Stand-in for the BepInEx plugin loader: the plugin base class, its logger, its attributes, and the
// loader's part that puts each plugin of an assembly on a GameObject of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            Guid = guid;
            Name = name;
            Version = version;
        }

        public string Guid { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { Guid = guid; }

        public string Guid { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string processName) { ProcessName = processName; }

        public string ProcessName { get; }
    }

    /// <summary>Writes each line to standard output with the plugin's name.</summary>
    public class PluginLogger
    {
        private readonly string pluginName;

        public PluginLogger(string pluginName) { this.pluginName = pluginName; }

        public void LogInfo(object message) => Console.WriteLine($"[Info: {pluginName}] {message}");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new PluginLogger(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }

        protected PluginLogger Logger { get; }
    }

    public static class PluginLoader
    {
        /// <summary>
        /// Puts each BepInPlugin class of the assembly on a GameObject of its own; its Start runs on
        /// the next frame.
        /// </summary>
        public static List<BaseUnityPlugin> Load(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                if (info != null) plugins.Add((BaseUnityPlugin)new GameObject(info.Name).AddComponent(type));
            }
            return plugins;
        }
    }
}
