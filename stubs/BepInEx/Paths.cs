// Stand-in for BepInEx's Paths (not the real loader): the config folder the loader uses; the host may point it elsewhere.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        private static string _config;

        public static string ConfigPath { get => _config ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); set => _config = value; }
    }
}
