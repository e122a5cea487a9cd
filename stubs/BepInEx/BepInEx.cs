// Stand-in for the BepInEx loader's library, written from this plug-in's calls.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

[assembly: InternalsVisibleTo("ServerSync")]

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    /// <summary>
    /// What the loader knows of one loaded plug-in. The host program fills these in.
    /// </summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
        public string Location { get; set; }

        public override string ToString()
        {
            return Metadata == null ? "(unknown plug-in)" : Metadata.Name + " " + Metadata.Version;
        }
    }

    /// <summary>
    /// Folders of the loader. The public setters exist only in this stand-in, so that the host
    /// program can choose the folders.
    /// </summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
        public static string PluginPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in type " + GetType().FullName + " has no BepInPlugin attribute.");
            }

            PluginInfo info;
            if (Chainloader.PluginInfos.TryGetValue(metadata.GUID, out info) && info != null)
            {
                info.Instance = this;
            }
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            // Passing true writes a settings file holding only its header when none exists yet.
            // The library's plug-in base passes false, so there the file first appears when a
            // setting is bound or saved.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}
