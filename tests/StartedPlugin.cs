using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Vikings_Archer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

/// <summary>
/// The one plugin of the test run, started as the chainloader starts it: its Awake and its Harmony
/// patches happen once in a process. Each test loads the scene it needs and resets it after.
/// </summary>
public static class StartedPlugin
{
    public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "vikings-archer-tests-" + Environment.ProcessId);

    private static readonly Lazy<Vikings_ArcherPlugin> Started = new(() =>
    {
        Directory.CreateDirectory(ConfigFolder);
        Paths.ConfigPath = ConfigFolder;
        // The other two plugins load first, as the plugin's soft dependencies.
        Chainloader.Start(typeof(AzuExtendedPlayerInventory.AzuExtendedPlayerInventoryPlugin), typeof(EpicLoot.EpicLootPlugin), typeof(Vikings_ArcherPlugin));
        return Chainloader.PluginInfos.Values.Select(info => info.Instance).OfType<Vikings_ArcherPlugin>().Single();
    });

    public static Vikings_ArcherPlugin Instance => Started.Value;

    /// <summary>Starts the plugin if needed, then loads the game's main scene.</summary>
    public static Vikings_ArcherPlugin LoadScene()
    {
        Vikings_ArcherPlugin plugin = Instance;
        Host.Reset();
        GameScene.Load();
        return plugin;
    }

    /// <summary>Loads the scene and spawns the local player holding the game's Bow, with arrows.</summary>
    public static Player SpawnArcher(int arrows = 50, string arrowPrefab = "ArrowWood")
    {
        LoadScene();
        Player player = Game.instance.SpawnPlayer(Vector3.zero);
        Host.Step(1f / 60f);
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData bow = inventory.AddItem("Bow", 1, 1, 0, 0L, "");
        if (arrows > 0) inventory.AddItem(arrowPrefab, arrows, 1, 0, 0L, "");
        player.EquipItem(bow);
        return player;
    }

    /// <summary>Puts a copy of one of the game's prefabs (a creature, an item) into the world.</summary>
    public static GameObject Spawn(string prefab, Vector3 position, Quaternion rotation) =>
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, rotation);

    /// <summary>Adds one item to the player's inventory and uses it from there, as a click does.</summary>
    public static ItemDrop.ItemData GiveAndUse(Player player, string prefab)
    {
        ItemDrop.ItemData item = player.GetInventory().AddItem(prefab, 1, 1, 0, 0L, "");
        player.UseItem(player.GetInventory(), item, true);
        return item;
    }
}
