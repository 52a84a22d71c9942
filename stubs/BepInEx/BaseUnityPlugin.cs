// Stand-in for BepInEx's BaseUnityPlugin (not the real loader): a MonoBehaviour with its own Info, Logger and .cfg file.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var type = GetType();
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
            if (meta == null)
                throw new InvalidOperationException($"Can't create an instance of {type.FullName}: it inherits from BaseUnityPlugin and has no BepInPlugin attribute.");
            var info = Chainloader.PluginInfos.Values.FirstOrDefault(p => p.Type == type && p.Instance == null) ?? PluginInfo.FromType(type);
            info.Instance = this;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }
    }
}
