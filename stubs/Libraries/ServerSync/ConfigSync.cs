// Stand-in for the ServerSync library compiled into the plugin (not the real library): ConfigSync keeps the registered
// config entries. One machine is server and client here, so the local side owns every value.
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ServerSync
{
    internal class ConfigSync
    {
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;

        private readonly List<OwnConfigEntryBase> allConfigs = new List<OwnConfigEntryBase>();
        private OwnConfigEntryBase lockedConfig;

        public ConfigSync(string name) { }

        // The local game is the server, so it is the source of truth for every synced value.
        public bool IsSourceOfTruth => true;

        public IEnumerable<OwnConfigEntryBase> ConfigEntries => allConfigs;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (allConfigs.FirstOrDefault(e => e.BaseConfig == configEntry) is SyncedConfigEntry<T> existing) return existing;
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
    }

    internal abstract class CustomSyncedValueBase
    {
        public object LocalBaseValue;
        // The owner of the value is the local machine (it is the server), so local writes go live.
        protected bool localIsOwner;

        public object BoxedValue { get; set; }

        protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
        {
            localIsOwner = configSync.IsSourceOfTruth;
        }
    }
}
