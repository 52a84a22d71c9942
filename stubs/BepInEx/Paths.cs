// Stand-in for BepInEx's Paths (not the real loader): folders the loader uses; the host may point them elsewhere.
using System.Diagnostics;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        private static string _root, _config, _plugins, _process;

        public static string GameRootPath => Directory.GetCurrentDirectory();
        public static string BepInExRootPath { get => _root ?? Path.Combine(GameRootPath, "BepInEx"); set => _root = value; }
        public static string ConfigPath { get => _config ?? Path.Combine(BepInExRootPath, "config"); set => _config = value; }
        public static string PluginPath { get => _plugins ?? Path.Combine(BepInExRootPath, "plugins"); set => _plugins = value; }
        public static string BepInExConfigPath => Path.Combine(ConfigPath, "BepInEx.cfg");
        public static string ProcessName { get => _process ?? Process.GetCurrentProcess().ProcessName; set => _process = value; }
    }
}
