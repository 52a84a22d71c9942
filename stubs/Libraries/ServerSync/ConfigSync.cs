// Stand-in for the ServerSync library compiled into the plugin (not the real library): ConfigSync keeps the registered
// config entries and custom synced values. One machine is server and client here, so the local side owns every value.
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ServerSync
{
    internal class ConfigSync
    {
        public static readonly HashSet<ConfigSync> configSyncs = new HashSet<ConfigSync>();

        public readonly string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        public bool ModRequired;

        private readonly List<OwnConfigEntryBase> allConfigs = new List<OwnConfigEntryBase>();
        private readonly List<CustomSyncedValueBase> allCustomValues = new List<CustomSyncedValueBase>();
        private OwnConfigEntryBase lockedConfig;
        private bool? forceConfigLocking;

        public ConfigSync(string name)
        {
            Name = name;
            configSyncs.Add(this);
        }

        // The local game is the server, so it is the source of truth for every synced value.
        public bool IsSourceOfTruth => true;

        // Locking binds clients to the server's values; the server itself is never locked out of its own settings.
        public bool IsLocked
        {
            get => (forceConfigLocking ?? (lockedConfig != null && Convert.ToBoolean(lockedConfig.BaseConfig.BoxedValue))) && !IsSourceOfTruth;
            set => forceConfigLocking = value;
        }

        public IEnumerable<OwnConfigEntryBase> ConfigEntries => allConfigs;
        public IEnumerable<CustomSyncedValueBase> CustomValues => allCustomValues;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (configData(configEntry) is SyncedConfigEntry<T> existing) return existing;
            var synced = new SyncedConfigEntry<T>(configEntry);
            allConfigs.Add(synced);
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            if (lockedConfig != null) throw new Exception("Cannot initialize locking ConfigEntry twice");
            var synced = new SyncedConfigEntry<T>(lockingConfig);
            lockedConfig = synced;
            return synced;
        }

        internal void AddCustomValue(CustomSyncedValueBase customValue)
        {
            if (allCustomValues.Any(v => v.Identifier == customValue.Identifier) || customValue.Identifier == "serverversion")
                throw new Exception("Cannot have multiple settings with the same name or with a reserved name (serverversion)");
            allCustomValues.Add(customValue);
            allCustomValues.Sort((a, b) => -a.Priority.CompareTo(b.Priority));
        }

        public static OwnConfigEntryBase ConfigData(ConfigEntryBase config) =>
            configSyncs.Select(s => s.configData(config)).FirstOrDefault(e => e != null);

        private OwnConfigEntryBase configData(ConfigEntryBase config) =>
            allConfigs.FirstOrDefault(e => e.BaseConfig == config) ?? (lockedConfig?.BaseConfig == config ? lockedConfig : null);

        public static SyncedConfigEntry<T> ConfigData<T>(ConfigEntry<T> config) => ConfigData((ConfigEntryBase)config) as SyncedConfigEntry<T>;
    }

    internal abstract class CustomSyncedValueBase
    {
        public object LocalBaseValue;
        public readonly string Identifier;
        public readonly Type Type;
        public readonly int Priority;
        // The owner of the value is the local machine (it is the server), so local writes go live.
        protected bool localIsOwner;

        private object boxedValue;
        public object BoxedValue
        {
            get => boxedValue;
            set
            {
                boxedValue = value;
                ValueChanged?.Invoke();
            }
        }

        public event Action ValueChanged;

        protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
        {
            Priority = priority;
            Identifier = identifier;
            Type = type;
            configSync.AddCustomValue(this);
            localIsOwner = configSync.IsSourceOfTruth;
        }
    }
}
