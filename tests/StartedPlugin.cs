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
        Chainloader.Start(typeof(Vikings_ArcherPlugin));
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
}
