// The host's part, nothing more: what BepInEx's chainloader, the game's scene load and the frame loop
// do when Valheim starts with the plugin installed.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Vikings_Archer;

// Starts the plugin as the game would and then prints what it registered. The config folder is set
// first because the plugin's constructor opens its .cfg under Paths.ConfigPath. The chainloader
// then creates the plugin, the scene loads, a player spawns and Host.Run drives frames. Afterwards
// the plugin's log lines, any host errors and the registration counts are printed.
Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
Chainloader.Start(typeof(Vikings_ArcherPlugin));
GameScene.Load();
Player player = Game.instance.SpawnPlayer(new Vector3(0f, 0f, 0f));
Host.Run(3f);

// Single throws unless exactly one loaded instance is a Vikings_ArcherPlugin, as when its load
// failed and the chainloader removed its entry again.
var plugin = Chainloader.PluginInfos.Values.Select(info => info.Instance).OfType<Vikings_ArcherPlugin>().Single();
Console.WriteLine();
Console.WriteLine("--- plugin log ---");
foreach (LogEventArgs line in Logger.GetHistory().Where(line => line.Source.SourceName == "Vikings_Archer"))
    Console.WriteLine(line);
foreach (Exception error in Host.Errors)
    Console.WriteLine($"[Error  :      Host] {error}");
Console.WriteLine("--- registered ---");
Console.WriteLine($"config file:      {plugin.Config.ConfigFilePath}");
Console.WriteLine($"patched methods:  {Harmony.GetAllPatchedMethods().Count()}");
Console.WriteLine($"items:            {ObjectDB.instance.m_items.Count}");
Console.WriteLine($"recipes:          {ObjectDB.instance.m_recipes.Count}");
Console.WriteLine($"pieces (Hammer):  {ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Count}");
Console.WriteLine($"prefabs:          {ZNetScene.instance.m_prefabs.Count}");
Console.WriteLine($"local player:     {player.GetPlayerName()} at {player.transform.position}");
