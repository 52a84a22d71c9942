// Stand-in for BepInEx's Chainloader (not the real loader): loads given plugin types as it would load plugin DLLs.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }
        private static ManualLogSource Log => BepInEx.Logging.Logger.LoaderSource;

        public static void Start(params Type[] plugins)
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                Object.DontDestroyOnLoad(ManagerObject);
            }
            ThreadingHelper.Initialize(ManagerObject);

            var candidates = new Dictionary<string, PluginInfo>();
            var order = new List<string>();
            foreach (var type in plugins)
            {
                var info = PluginInfo.FromType(type);
                if (info == null) { Log.LogWarning($"Skipping type {type.FullName}: no BepInPlugin attribute"); continue; }
                string guid = info.Metadata.GUID;
                if (PluginInfos.ContainsKey(guid) || candidates.ContainsKey(guid)) { Log.LogWarning($"Skipping [{info}]: a plugin with GUID {guid} is already loaded"); continue; }
                candidates[guid] = info;
                order.Add(guid);
            }

            Log.LogMessage($"{candidates.Count} plugin{(candidates.Count == 1 ? "" : "s")} to load");
            foreach (var guid in Sort(candidates, order))
            {
                var info = candidates[guid];
                var incompatible = info.Incompatibilities.Select(i => i.IncompatibilityGUID)
                    .Where(g => PluginInfos.ContainsKey(g) || candidates.ContainsKey(g)).ToList();
                if (incompatible.Count > 0) { Log.LogWarning($"Could not load [{info}] because it is incompatible with: {string.Join(", ", incompatible)}"); continue; }

                // Only the GUID of a hard dependency is checked here, while BepInEx also checks
                // its minimum version.
                var missing = info.Dependencies
                    .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0)
                    .Select(d => d.DependencyGUID).Where(g => !PluginInfos.ContainsKey(g)).ToList();
                if (missing.Count > 0) { Log.LogWarning($"Could not load [{info}] because it has missing dependencies: {string.Join(", ", missing)}"); continue; }

                Log.LogInfo($"Loading [{info}]");
                PluginInfos[guid] = info;
                try { ManagerObject.AddComponent(info.Type); }
                catch (Exception e)
                {
                    PluginInfos.Remove(guid);
                    Log.LogError($"Error loading [{info}]: {(e is System.Reflection.TargetInvocationException t && t.InnerException != null ? t.InnerException : e)}");
                }
            }
            Log.LogMessage("Chainloader startup complete");
        }

        private static List<string> Sort(Dictionary<string, PluginInfo> candidates, List<string> order)
        {
            var sorted = new List<string>();
            var state = new Dictionary<string, bool>();
            void Visit(string guid, Stack<string> path)
            {
                if (state.TryGetValue(guid, out bool done))
                {
                    if (!done) Log.LogError($"Cyclic dependency: {string.Join(" -> ", path.Reverse().Append(guid))}");
                    return;
                }
                state[guid] = false;
                path.Push(guid);
                foreach (var dep in candidates[guid].Dependencies.Select(d => d.DependencyGUID).Where(candidates.ContainsKey))
                    Visit(dep, path);
                path.Pop();
                state[guid] = true;
                sorted.Add(guid);
            }
            foreach (var guid in order) Visit(guid, new Stack<string>());
            return sorted;
        }
    }
}
