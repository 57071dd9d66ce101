// Stand-in for the BepInEx loader: the plugin attribute, the plugin base class and its logger, and
// the UnpatchSelf of the Harmony that the loader ships.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Version { get; }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// The loader sets Info from the plugin's attribute.
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
        }

        protected ManualLogSource Logger { get; } = new ManualLogSource();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public void LogInfo(object data) => Console.WriteLine(data);
    }
}

namespace BepInEx.Configuration
{
    /// Lets the plugin's using directive compile.
    public sealed class ConfigFile
    {
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// HarmonyX, which the loader ships, has UnpatchSelf; Lib.Harmony removes by owner id.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
