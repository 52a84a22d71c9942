/*
 * BepInEx entry point: Awake binds every config entry with per-set saving off, registers items and
 * pieces, and applies Harmony patches. It then saves once and starts watching the config file.
 * Each entry goes through config<T>, which tags the description with its sync status and registers
 * it with ConfigSync, so SetupServerSync must run first. The watcher debounces file events: each
 * event stamps _lastCfgWrite, and at most one coroutine waits for 0.75 s of quiet before
 * reloading, retrying up to three times on IOException. _watcherReady and _reloadScheduled are
 * shared by the event handler, the coroutine and disposal.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using UnityEngine;


namespace Vikings_Archer;

[BepInPlugin(ModGUID, ModName, ModVersion)]
[BepInDependency("randyknapp.mods.epicloot", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("Azumatt.AzuExtendedPlayerInventory", BepInDependency.DependencyFlags.SoftDependency)]
[BepInIncompatibility("Azumatt.BowsBeforeHoes")]
public class Vikings_ArcherPlugin : BaseUnityPlugin
{
    internal const string ModName = "Vikings_Archer";
    internal const string ModVersion = "1.2.9";
    internal const string Author = "caldebex";

    /// <summary>
    /// Names the plugin in the attribute above and the Harmony instance; SetupServerSync reads it
    /// back through Info.Metadata.GUID.
    /// </summary>
    private const string ModGUID = Author + "." + ModName;
    /// <summary>
    /// Bound directly rather than through config&lt;T&gt;, so it gets no sync suffix and is
    /// registered as the locking entry instead.
    /// </summary>
    private static ConfigEntry<bool> _serverConfigLocked = null!;
    private readonly Harmony _harmony = new(ModGUID);

    /// <summary>
    /// Static so patch classes can read them, as BowAndKnifeStealthReduction does; they stay null
    /// until BindConfigs runs in Awake.
    /// </summary>
    internal static ConfigEntry<bool> CE_ManualSlot_Enabled = null!;
    internal static ConfigEntry<bool> CE_QuiverSlot_Enabled = null!;

    internal static ConfigEntry<bool> CE_QuiverBackVisual_Enabled = null!;
    internal static ConfigEntry<bool> CE_QuiverAmmoHud_Enabled = null!;
    internal static ConfigEntry<KeyboardShortcut> CE_QuiverOpen_Key = null!;
    internal static ConfigEntry<bool> CE_QuiverAutoCollect_Enabled = null!;
    internal static ConfigEntry<bool> CE_QuiverCycle_Enabled = null!;
    internal static ConfigEntry<KeyboardShortcut> CE_QuiverCycle_Key = null!;

    internal static ConfigEntry<bool> CE_BowZoom_Enabled = null!;
    internal static ConfigEntry<float> CE_BowZoom_Fov = null!;
    internal static ConfigEntry<float> CE_BowZoom_Speed = null!;
    internal static ConfigEntry<float> CE_BowZoom_ReturnDelay = null!;

    internal static ConfigEntry<bool> CE_BowNoiseReduction_Enabled = null!;
    internal static ConfigEntry<float> CE_BowNoiseReduction_Max = null!;

    internal static ConfigEntry<bool> CE_BowAndKnifeStealthReduction_Enabled = null!;
    internal static ConfigEntry<float> CE_BowAndKnifeStealthReduction_Max = null!;

    internal static ConfigSync ConfigSync = null!;

    void Awake()
    {
        LocalizationManager.Localizer.Load();

        // Bind everything without writing each entry to disk; one save below
        // covers the whole batch.
        bool saveWasEnabled = Config.SaveOnConfigSet;
        Config.SaveOnConfigSet = false;
        try
        {
            // Has to come before BindConfigs, because config<T> calls AddConfigEntry on the static
            // ConfigSync, which is null until this runs.
            SetupServerSync();
            BindConfigs();
            AbilityProfiles.Bind(this);

            Registrations_WorkBench.RegisterWorkBench();
            Registrations_Armor.RegisterArmor();

            Registrations_InstructionManuals.RegisterInstructionManuals();
            Registrations_MultiShotManuals.RegisterMultiShotManuals();
            Registrations_BarrageManuals.RegisterBarrageManuals();
            Registrations_RicochetManuals.RegisterRicochetManuals();
            Registrations_SentinelManuals.RegisterSentinelManuals();
            Registrations_DeathMarkManuals.RegisterDeathMarkManuals();

            Registrations_Bows.RegisterBows();
            Registrations_GameObjects.RegisterGameObjects();
            Registrations_Arrows.RegisterArrows();
            Registrations_Quiver.RegisterQuiver();

            ArcherAzuSlots.Initialize();

            // Applies every HarmonyPatch class in this assembly, including the stealth postfix;
            // the compatibility patches that follow use the same Harmony instance.
            _harmony.PatchAll();
            EpicLootCompatibility.Apply(_harmony);
            AzuUtilityExclusivityCompatibility.Apply(_harmony);
            ArcherAudioMixer.Initialize(this);

            QuiverItemData.AmmoAutoSelected += QuiverContainerGui.OnAmmoAutoSelected;

            // Attached to the plugin's own GameObject, so it lives as long as the plugin does.
            gameObject.AddComponent<QuiverAmmoHud>();
        }
        finally
        {
            // Restored even if a registration throws; that exception still leaves Awake, so the
            // save and watcher setup below are skipped.
            Config.SaveOnConfigSet = saveWasEnabled;
        }

        // A single write covers every entry bound above, including defaults for newly added ones.
        Config.Save();
        SetupConfigWatcher();
    }

    private void BindConfigs()
    {
        // The trailing false marks an entry as not synced; entries that omit the argument, such as
        // the noise and stealth settings, default to synced.
        CE_ManualSlot_Enabled = config("01 - General", "Manual Slot", true,
            "Show the Manual slot in AzuExtendedPlayerInventory. Manuals can still be equipped without it. Requires restart.", false);
        CE_QuiverSlot_Enabled = config("01 - General", "Quiver Slot", true,
            "Show the Quiver slot in AzuExtendedPlayerInventory. Quivers can still be equipped without it. Requires restart.", false);

        CE_QuiverBackVisual_Enabled = config("02 - Quiver", "Enable Quiver Visual", true,
            "Enable the equipped quiver visual on the player's back.", true);
        CE_QuiverAmmoHud_Enabled = config("02 - Quiver", "Enable Quiver Ammo HUD", true,
            "Show the selected and total arrow count beside the crosshair while a bow is equipped.", false);
        CE_QuiverOpen_Key = config("02 - Quiver", "Quiver Open Key",
            new KeyboardShortcut(KeyCode.E, KeyCode.LeftAlt),
            "Key combination that opens the equipped quiver while pointing at it in the inventory.", false);
        CE_QuiverAutoCollect_Enabled = config("02 - Quiver", "Collect Arrows Into Quiver", true,
            "Picked up arrows go straight into the equipped quiver when it has room for them.", false);
        CE_QuiverCycle_Enabled = config("02 - Quiver", "Enable Arrow Cycle Key", true,
            "Allow switching the selected quiver arrow with a key, without opening the inventory.", false);
        CE_QuiverCycle_Key = config("02 - Quiver", "Arrow Cycle Key", new KeyboardShortcut(KeyCode.Y),
            "Key that selects the next arrow type in the equipped quiver. Hold Shift to go back. Avoid keys the game already uses (T opens the emote wheel, G the radial menu).", false);

        CE_BowZoom_Enabled = config("03 - Bow Zoom", "Enable Bow Zoom", true,
            "Enable camera zoom while drawing a bow.", false);
        CE_BowZoom_Fov = config("03 - Bow Zoom", "Bow Zoom FOV", 30f,
            "Target camera field of view while drawing a bow.", false);
        CE_BowZoom_Speed = config("03 - Bow Zoom", "Bow Zoom Speed", 5f,
            "Speed used to smoothly blend the camera zoom.", false);
        CE_BowZoom_ReturnDelay = config("03 - Bow Zoom", "Bow Zoom Return Delay", 0.1f,
            "Time in seconds before the zoom starts returning after bow draw/attack stops.", false);

        CE_BowNoiseReduction_Enabled = config("04 - Bow Noise Reduction", "Enable Noise Reduction", true,
            "Enable linear bow noise reduction based on Bow skill.");
        CE_BowNoiseReduction_Max = config("04 - Bow Noise Reduction", "Max Noise Reduction", 0.90f,
            "Maximum linear noise reduction. 0.50 means 50% less noise at 100 Bow skill.");

        CE_BowAndKnifeStealthReduction_Enabled = config("05 - Ranged and Knife Stealth Reduction", "Enable Stealth Reduction", true,
            "Enables stealth factor reduction while crouching with bows or knives. The reduction scales with the related weapon skill.");
        // With 0.90, a crouching archer at skill 100 keeps 10% of their stealth factor; the patch
        // clamps values outside 0..1.
        CE_BowAndKnifeStealthReduction_Max = config("05 - Ranged and Knife Stealth Reduction", "Max Stealth Reduction", 0.90f,
            "Maximum stealth factor reduction at skill level 100. Example: 0.5 means up to 50% reduction.");
    }

    /// <summary>
    /// Shadows ServerSync.ConfigurationManagerAttributes inside this class; attached as a tag, it
    /// hides the lock entry from configuration manager UIs that read Browsable.
    /// </summary>
    private sealed class ConfigurationManagerAttributes
    {
        public bool? Browsable = false;
    }

    /// <summary>
    /// Example: "Enable camera zoom while drawing a bow." with synchronizedSetting false is bound
    /// as "Enable camera zoom while drawing a bow. [Not Synced with Server]". AcceptableValues and
    /// Tags carry over unchanged.
    /// </summary>
    internal ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
    {
        ConfigDescription extendedDescription =
            new(
                description.Description +
                (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                description.AcceptableValues, description.Tags);
        ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

        SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
        // Set after registration; OwnConfigEntryBase defaults it to true. The raw ConfigEntry is
        // returned, so callers read .Value directly.
        syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

        return configEntry;
    }

    internal ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true) =>
        config(group, name, value, new ConfigDescription(description), synchronizedSetting);

    private void SetupServerSync()
    {
        // CurrentVersion and MinimumRequiredVersion come from the same metadata version, so the
        // minimum equals this build's version.
        ConfigSync = new ConfigSync(Info.Metadata.GUID) { DisplayName = Info.Metadata.Name, CurrentVersion = Info.Metadata.Version.ToString(), MinimumRequiredVersion = Info.Metadata.Version.ToString() };
        _serverConfigLocked = Config.Bind("01 - General", "Lock Configuration", true, new ConfigDescription("If true, the server locks synchronized configs.", null, new ConfigurationManagerAttributes { Browsable = false }));
        ConfigSync.AddLockingConfigEntry(_serverConfigLocked);
    }

    // File watching is a convenience, never a crash source: a misbehaving
    // watcher must surface as a log line, not an uncaught exception.
    private FileSystemWatcher? _configWatcher;
    /// <summary>
    /// Holds Stopwatch ticks, which is why elapsed time is divided by Stopwatch.Frequency.
    /// </summary>
    private long _lastCfgWrite;
    /// <summary>
    /// Keeps at most one reload coroutine running at a time.
    /// </summary>
    private bool _reloadScheduled;
    /// <summary>
    /// Gates both the handler and the coroutine; disposal clears it so a waiting coroutine exits
    /// without reloading.
    /// </summary>
    private bool _watcherReady;

    private void SetupConfigWatcher()
    {
        try
        {
            // Clearing any previous watcher first means a repeated setup never leaves two watchers
            // raising events.
            DisposeConfigWatcher();
            // Watches only the single file named by Config.ConfigFilePath, not the rest of its
            // directory.
            _configWatcher = new FileSystemWatcher(Path.GetDirectoryName(Config.ConfigFilePath)!, Path.GetFileName(Config.ConfigFilePath))
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                // BepInEx's main-thread dispatcher: Changed arrives on a
                // watcher worker thread, and our handler starts a coroutine.
                SynchronizingObject = ThreadingHelper.SynchronizingObject
            };
            _configWatcher.Changed += OnConfigFileChanged;
            // Created and Renamed are treated like Changed, so a file that is replaced rather than
            // written in place still triggers a reload.
            _configWatcher.Created += OnConfigFileChanged;
            _configWatcher.Renamed += OnConfigFileChanged;
            _configWatcher.Error += (_, args) => ArcherLog.Warning($"Configuration watcher failed: {args.GetException()}");
            // Set before events are enabled, so the first event is not dropped by the gate in
            // OnConfigFileChanged.
            _watcherReady = true;
            _configWatcher.EnableRaisingEvents = true;
        }
        catch (Exception e)
        {
            // Disposes any partly built watcher and clears both flags, leaving the plugin running
            // without auto-reload.
            DisposeConfigWatcher();
            ArcherLog.Warning($"Automatic configuration reload is unavailable: {e}");
        }
    }

    private void DisposeConfigWatcher()
    {
        _watcherReady = false;
        _reloadScheduled = false;
        if (_configWatcher == null) return;
        _configWatcher.EnableRaisingEvents = false;
        _configWatcher.Dispose();
        _configWatcher = null;
    }

    private void OnConfigFileChanged(object sender, FileSystemEventArgs args)
    {
        if (!_watcherReady) return;
        // Every event refreshes the timestamp, even when a reload is already scheduled, which
        // extends the quiet period.
        _lastCfgWrite = Stopwatch.GetTimestamp();
        if (_reloadScheduled) return;
        _reloadScheduled = true;
        StartCoroutine(ReloadConfigAfterQuietPeriod());
    }

    private IEnumerator ReloadConfigAfterQuietPeriod()
    {
        try
        {
            // Allows up to three reads; the loop also stops as soon as the watcher is disposed.
            for (int attempt = 0; attempt < 3 && _watcherReady; attempt++)
            {
                // Settle first: editors and sync tools write in bursts.
                while (_watcherReady && (Stopwatch.GetTimestamp() - _lastCfgWrite) / (double)Stopwatch.Frequency < 0.75)
                    yield return null;
                if (!_watcherReady) break;

                bool saveWasEnabled = Config.SaveOnConfigSet;
                bool retry = false;
                try
                {
                    // A reload must not rewrite the file we just read.
                    Config.SaveOnConfigSet = false;
                    Config.Reload();
                }
                catch (IOException error)
                {
                    // Mid-save or locked by another process: try again after
                    // another quiet period.
                    retry = true;
                    // Attempt 2 is the last pass, so only the final IOException is logged; earlier
                    // ones retry silently.
                    if (attempt == 2) ArcherLog.Warning($"Configuration could not be read after 3 attempts: {error}");
                }
                catch (Exception error)
                {
                    // Non-IO failures are logged once and not retried, because retry stays false
                    // and the loop breaks.
                    ArcherLog.Error($"Configuration reload failed: {error}");
                }
                finally
                {
                    Config.SaveOnConfigSet = saveWasEnabled;
                }
                if (!retry) break;
                // Resetting the stamp makes the next attempt wait another full 0.75 s before
                // reading again.
                _lastCfgWrite = Stopwatch.GetTimestamp();
            }
        }
        finally
        {
            // Cleared however the loop ends, so a later file event can schedule a new reload.
            _reloadScheduled = false;
        }
    }

    private void OnDestroy()
    {
        // Stops file events and clears _watcherReady, so a pending reload coroutine ends without
        // reading the file.
        DisposeConfigWatcher();
    }
}
