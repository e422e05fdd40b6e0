/*
 * Stand-in for the plug-in loader: the attributes a plug-in declares itself with, the plug-in base
 * class with its log, the log that writes "[Level:Source] text" lines to the console, and a
 * chainloader that starts the plug-in types it is given as components, in order, and records each
 * one. Start and Update are left to the frame loop, as in the game.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; private set; }
        public string Name { get; private set; }
        public Version Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>A soft dependency need not be there for the plug-in to load.</summary>
        public enum DependencyFlags { SoftDependency = 2 }

        /// <summary>Declares the plug-in that this one depends on; the stand-in loads in the order given.</summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    /// <summary>The base of every plug-in; its log is named after the plug-in.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected Logging.ManualLogSource Logger { get; private set; }
    }

    /// <summary>What the loader knows of one loaded plug-in.</summary>
    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static GameObject _manager;

        /// <summary>The loaded plug-ins by guid.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Creates each plug-in type as a component, in the order given, and records it.</summary>
        public static void Start(params Type[] plugins)
        {
            if (_manager == null) _manager = new GameObject("BepInEx_Manager");
            foreach (Type type in plugins)
            {
                var info = new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>() };
                info.Instance = (BaseUnityPlugin)_manager.AddComponent(type);
                PluginInfos[info.Metadata.GUID] = info;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; private set; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data) { Console.WriteLine("[" + level + ":" + SourceName + "] " + data); }
    }
}
