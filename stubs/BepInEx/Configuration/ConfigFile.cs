// Stand-in for BepInEx's ConfigFile (not the real loader): binds typed settings and reads/writes a real .cfg text file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly object _ioLock = new object();
        private bool _reloading;

        public Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file for settings not bound yet; a later Bind takes its value from here, and Save keeps them.
        public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public BepInPlugin OwnerMetadata { get; }

        public event EventHandler ConfigReloaded;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntryBase this[string section, string key] { get { lock (_ioLock) return Entries[new ConfigDefinition(section, key)]; } }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // BepInEx throws ArgumentException here for a type TomlTypeConverter cannot convert;
            // this stub binds it anyway, and that type fails only when Save converts its value.
            var configDefinition = new ConfigDefinition(section, key);
            lock (_ioLock)
            {
                if (Entries.TryGetValue(configDefinition, out var existing))
                    return existing as ConfigEntry<T> ?? throw new ArgumentException($"The setting {configDefinition} is already bound with type {existing.SettingType}");
                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                if (OrphanedEntries.TryGetValue(configDefinition, out var text))
                {
                    entry.SetSerializedValue(text);
                    OrphanedEntries.Remove(configDefinition);
                }
                Entries[configDefinition] = entry;
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        public void Reload()
        {
            lock (_ioLock)
            {
                var values = new List<KeyValuePair<ConfigDefinition, string>>();
                string section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    try { values.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, line.Substring(0, eq).Trim()), line.Substring(eq + 1).Trim())); }
                    catch (ArgumentException) { }
                }
                _reloading = true;
                try
                {
                    OrphanedEntries.Clear();
                    foreach (var kv in values)
                    {
                        if (Entries.TryGetValue(kv.Key, out var entry)) entry.SetSerializedValue(kv.Value);
                        else OrphanedEntries[kv.Key] = kv.Value;
                    }
                }
                finally { _reloading = false; }
            }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            lock (_ioLock)
            {
                var dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var all = Entries.Select(kv => (def: kv.Key, entry: kv.Value, text: kv.Value.GetSerializedValue()))
                    .Concat(OrphanedEntries.Select(kv => (def: kv.Key, entry: (ConfigEntryBase)null, text: kv.Value)));
                using (var w = new StreamWriter(ConfigFilePath, false, new UTF8Encoding(false)))
                {
                    if (OwnerMetadata != null)
                    {
                        w.WriteLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}");
                        w.WriteLine($"## Plugin GUID: {OwnerMetadata.GUID}");
                        w.WriteLine();
                    }
                    foreach (var group in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                    {
                        w.WriteLine($"[{group.Key}]");
                        w.WriteLine();
                        foreach (var (def, entry, text) in group)
                        {
                            if (entry != null) entry.WriteDescription(w);
                            w.WriteLine($"{def.Key} = {text}");
                            w.WriteLine();
                        }
                    }
                }
            }
        }

        // A changed value is saved unless saving on set is off or the change comes from Reload.
        public void OnSettingChanged(ConfigEntryBase changedEntryBase)
        {
            // BepInEx raises ConfigFile.SettingChanged for the changed entry before saving; this
            // stub has no such event.
            lock (_ioLock)
                if (!Entries.TryGetValue(changedEntryBase.Definition, out var registered) || registered != changedEntryBase || !SaveOnConfigSet || _reloading) return;
            Save();
        }
    }
}
