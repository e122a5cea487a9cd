// Stand-in for the ServerSync library, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    /// <summary>
    /// What ServerSync knows of one synchronized entry. It travels as a tag on the entry's
    /// description, where configuration tools look for it.
    /// </summary>
    public abstract class OwnConfigEntryBase
    {
        internal object LocalBaseValue;
        public bool SynchronizedConfig = true;

        internal abstract ConfigEntryBase BaseConfig { get; }
    }

    public class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        private readonly ConfigEntry<T> SourceConfig;

        public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
        {
            SourceConfig = sourceConfig;
        }

        internal override ConfigEntryBase BaseConfig
        {
            get { return SourceConfig; }
        }
    }

    /// <summary>
    /// Keeps a mod's settings in step between server and clients. With no network here, this
    /// machine is the source of truth unless the host program says otherwise, and a locked
    /// configuration refuses local edits of synchronized entries while it is not.
    /// </summary>
    public class ConfigSync
    {
        private readonly List<OwnConfigEntryBase> _entries = new List<OwnConfigEntryBase>();
        private OwnConfigEntryBase _lockingEntry;

        private readonly string _name;

        public ConfigSync(string name)
        {
            _name = name;
        }

        /// <summary>
        /// True while values received from a server are being applied.
        /// </summary>
        public static bool ProcessingServerUpdate { get; private set; }

        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }

        /// <summary>
        /// The setter is for this stand-in's host program, to play a client that has joined a server.
        /// </summary>
        public bool IsSourceOfTruth { get; set; } = true;

        public bool IsLocked
        {
            get
            {
                if (_lockingEntry == null) return false;
                object value = _lockingEntry.BaseConfig.BoxedValue;
                return value is bool && (bool)value;
            }
        }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (configEntry == null) throw new ArgumentNullException(nameof(configEntry));
            SyncedConfigEntry<T> synced = FindEntry(configEntry) as SyncedConfigEntry<T>;
            if (synced != null) return synced;

            synced = new SyncedConfigEntry<T>(configEntry);
            synced.LocalBaseValue = configEntry.Value;
            AddTag(configEntry, synced);
            configEntry.SettingChanged += (sender, args) => OnEntryChanged(synced);
            _entries.Add(synced);
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            if (_lockingEntry != null) throw new InvalidOperationException("There can be only one locking entry for " + _name + ".");
            SyncedConfigEntry<T> synced = AddConfigEntry(lockingConfig);
            _lockingEntry = synced;
            return synced;
        }

        private OwnConfigEntryBase FindEntry(ConfigEntryBase configEntry)
        {
            foreach (OwnConfigEntryBase entry in _entries)
            {
                if (entry.BaseConfig == configEntry) return entry;
            }
            return null;
        }

        private void OnEntryChanged(OwnConfigEntryBase entry)
        {
            ConfigEntryBase config = entry.BaseConfig;
            if (ProcessingServerUpdate) return;
            if (!IsSourceOfTruth && entry.SynchronizedConfig && entry != _lockingEntry && IsLocked)
            {
                // A locked configuration refuses local edits: put back the value last accepted.
                if (!Equals(config.BoxedValue, entry.LocalBaseValue))
                {
                    ProcessingServerUpdate = true;
                    try
                    {
                        config.BoxedValue = entry.LocalBaseValue;
                    }
                    finally
                    {
                        ProcessingServerUpdate = false;
                    }
                }
                return;
            }
            entry.LocalBaseValue = config.BoxedValue;
        }

        private static void AddTag(ConfigEntryBase configEntry, OwnConfigEntryBase tag)
        {
            object[] tags = configEntry.Description.Tags ?? new object[0];
            object[] withTag = new object[tags.Length + 1];
            Array.Copy(tags, withTag, tags.Length);
            withTag[tags.Length] = tag;
            configEntry.Description.Tags = withTag;
        }
    }
}
