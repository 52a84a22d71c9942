// Stand-in for BepInEx's PluginInfo (not the real loader): what the chainloader knows about one loaded plugin.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public IEnumerable<BepInDependency> Dependencies { get; set; } = Array.Empty<BepInDependency>();
        public IEnumerable<BepInIncompatibility> Incompatibilities { get; set; } = Array.Empty<BepInIncompatibility>();
        public BaseUnityPlugin Instance { get; set; }
        public Type Type { get; set; }

        public static PluginInfo FromType(Type type)
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
            if (meta == null) return null;
            return new PluginInfo
            {
                Metadata = meta, Type = type,
                Dependencies = type.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>().ToArray(),
                Incompatibilities = type.GetCustomAttributes(typeof(BepInIncompatibility), true).Cast<BepInIncompatibility>().ToArray(),
            };
        }

        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }
}
