// Stand-in for the BepInEx loader, which can't be had here: the plug-in attribute and the base
// class that gives a plug-in its settings and its log.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    /// <summary>
    /// The loader adds a plug-in to a GameObject; its settings and log are named by its
    /// BepInPlugin attribute.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile();
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A plug-in's settings, kept in memory.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        /// <summary>
        /// The first call for a section and key makes the entry with the default; later calls give
        /// the same entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string name = section + "/" + key;
            if (!entries.ContainsKey(name)) entries[name] = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entries[name];
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each line, with the plug-in's name, to standard output.
    /// </summary>
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            System.Console.WriteLine("[Info   :" + sourceName + "] " + data);
        }
    }
}
