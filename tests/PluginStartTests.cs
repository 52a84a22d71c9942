/*
 * Loads the scene and checks what the plugin's start left behind: the cfg file's sections and
 * descriptions, which entries sync with the server, and the Harmony patches. Each patch class in
 * the plugin's assembly must have its target patched. The test also checks that items, a recipe
 * and the table prefab are registered and that no warning or error was logged.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Vikings_Archer;
using Xunit;

namespace Plugin.Tests;

public class PluginStartTests
{
    [Fact]
    public void StartWritesConfigRegistersSyncPatchesAndItems()
    {
        // Taken before loading, so the lines this test causes start at this index.
        int before = Logger.GetHistory().Count;
        Vikings_ArcherPlugin plugin = StartedPlugin.LoadScene();
        Game.instance.SpawnPlayer(Vector3.zero);
        Host.Run(0.5f);
        try
        {
            string cfg = File.ReadAllText(plugin.Config.ConfigFilePath);
            foreach (string section in new[] { "01 - General", "02 - Quiver", "03 - Bow Zoom", "04 - Bow Noise Reduction",
                         "05 - Ranged and Knife Stealth Reduction", "Multi Shot Manual I", "Death Mark Manual VII" })
                Assert.Contains($"[{section}]", cfg);
            // There are 40 section headers in all, counting those named above.
            Assert.Equal(40, cfg.Split('\n').Count(line => line.StartsWith("[")));
            Assert.Contains("## Maximum linear noise reduction. 0.50 means 50% less noise at 100 Bow skill. [Synced with Server]", cfg);
            Assert.Contains("## Enable camera zoom while drawing a bow. [Not Synced with Server]", cfg);
            Assert.Contains("## If true, the server locks synchronized configs.\n", cfg.Replace("\r", ""));

            var synced = Vikings_ArcherPlugin.ConfigSync.ConfigEntries.ToList();
            Assert.Contains(synced, entry => entry.BaseConfig == Vikings_ArcherPlugin.CE_BowZoom_Fov && !entry.SynchronizedConfig);
            Assert.Contains(synced, entry => entry.BaseConfig == Vikings_ArcherPlugin.CE_QuiverBackVisual_Enabled && entry.SynchronizedConfig);

            var patched = Harmony.GetAllPatchedMethods().Where(method => Harmony.GetPatchInfo(method).Owners.Contains("caldebex.Vikings_Archer")).ToHashSet();
            // Each type whose merged Harmony attributes name both a declaring type and a method
            // must have that method patched under the plugin's id; other types are skipped.
            // Without argument types, the method is looked up by name alone.
            foreach (System.Type patchClass in typeof(Vikings_ArcherPlugin).Assembly.GetTypes())
            {
                HarmonyMethod target = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromType(patchClass));
                if (target.declaringType == null || target.methodName == null) continue;
                MethodBase original = target.argumentTypes == null
                    ? AccessTools.DeclaredMethod(target.declaringType, target.methodName)
                    : AccessTools.DeclaredMethod(target.declaringType, target.methodName, target.argumentTypes);
                Assert.True(original != null && patched.Contains(original), $"{patchClass.FullName} did not patch {target.declaringType.Name}.{target.methodName}");
            }
            Assert.Contains(patched, method => method.Name == nameof(InventoryGui.OnSelectedItem));

            foreach (string item in new[] { "RDA_bow_plains", "RD_arc_cape_meadows", "RD_instructions_multishot_03", "RDA_quiver_03", "RDA_bforest_blunt_arrow" })
            {
                Assert.NotNull(ObjectDB.instance.GetItemPrefab(item));
                Assert.NotNull(ZNetScene.instance.GetPrefab(item));
            }
            Assert.Contains(ObjectDB.instance.m_recipes, recipe => recipe.m_item != null && recipe.m_item.name == "RDA_quiver_03");
            Assert.NotNull(ZNetScene.instance.GetPrefab("RDA_archer_table_01"));

            Assert.Empty(Host.Errors);
            // The start's lines and this test's own: other tests log warnings on purpose.
            var history = Logger.GetHistory();
            // FindIndex gives -1 when the startup line is missing, so started becomes 0 and the
            // first part is empty. Skip starts at the later of before and started, so no line is
            // checked twice.
            int started = history.FindIndex(line => line.Data?.ToString() == "Chainloader startup complete") + 1;
            // Among BepInEx's flag levels, Fatal, Error and Warning are the values at or below
            // Warning; None is 0 and is excluded.
            Assert.DoesNotContain(history.Take(started).Concat(history.Skip(System.Math.Max(before, started))), line => line.Level <= LogLevel.Warning && line.Level != LogLevel.None);
        }
        finally
        {
            Host.Reset();
        }
    }
}
