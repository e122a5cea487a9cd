/*
 * Wraps one ServerSync ConfigSync that carries selected BepInEx config entries from server to
 * clients, and counts each entry added so the counts can be reported in a diagnostic summary.
 * Initialize must run before either Add method, and again after Reset, because GetSync throws
 * while no instance is held. Each added entry's description tags are checked for a ServerSync
 * type, and a warning keyed to that entry is logged when none is found.
 */
namespace Brivovel.Core.Configuration;

using System;
using BepInEx.Configuration;
using Brivovel.Core.Diagnostics;
using ServerSync;

internal static class ServerSyncBridge {
    private static object _syncObject;
    private static int _syncedEntryCount;
    private static int _lockingEntryCount;

    internal static void Initialize(string pluginGuid, string displayName, string version) {
        ConfigSync sync = new ConfigSync(pluginGuid) {
            DisplayName = displayName,
            CurrentVersion = version,
            MinimumRequiredVersion = version,
            ModRequired = true
        };
        _syncObject = sync;
        _syncedEntryCount = 0;
        _lockingEntryCount = 0;
    }

    internal static void AddLockingConfigEntry(ConfigEntry<bool> entry) {
        GetSync().AddLockingConfigEntry(entry);
        // The counter only advances after ServerSync accepted the entry without throwing.
        _lockingEntryCount++;
        ValidateConfigurationManagerSyncMetadata(entry);
    }

    internal static void AddConfigEntry<T>(ConfigEntry<T> entry) {
        SyncedConfigEntry<T> syncedEntry = GetSync().AddConfigEntry(entry);
        syncedEntry.SynchronizedConfig = true;
        _syncedEntryCount++;
        ValidateConfigurationManagerSyncMetadata(entry);
    }

    internal static void Reset() {
        // Advancing the coordinator's generation stops any deferred flush still waiting from
        // before this reset.
        SynchronizedConfigRuntimeCoordinator.Reset();
        _syncObject = null;
        _syncedEntryCount = 0;
        _lockingEntryCount = 0;
    }

    internal static string GetDiagnosticSummary() {
        // For example: "ServerSync initialized=True, synced=5, locking=1".
        return "ServerSync initialized=" + (_syncObject != null) + ", synced=" + _syncedEntryCount + ", locking=" + _lockingEntryCount;
    }

    private static ConfigSync GetSync() {
        ConfigSync sync = _syncObject as ConfigSync;
        if (sync == null) {
            throw new InvalidOperationException("ServerSyncBridge was used before successful initialization.");
        }
        return sync;
    }

    private static void ValidateConfigurationManagerSyncMetadata(ConfigEntryBase entry) {
        if (entry == null) {
            return;
        }
        object[] tags = entry.Description?.Tags;
        if (tags != null) {
            foreach (object tag in tags) {
                // Walks each tag's type and its base types, matching the full name ordinally; a
                // null tag gives a null type and is skipped.
                for (Type type = tag?.GetType(); type != null; type = type.BaseType) {
                    if (string.Equals(type.FullName, "ServerSync.OwnConfigEntryBase", StringComparison.Ordinal)) {
                        return;
                    }
                }
            }
        }
        // For example "01 - Features/Rings", which is also the key the warning is logged under.
        string name = entry.Definition.Section + "/" + entry.Definition.Key;
        ModLog.WarningOnce("serversync-cm-metadata:" + name, "ServerSync metadata tag was not found for synchronized config entry '" + name + "'. Synchronization remains enabled, but Configuration Manager may not display live server-lock state for this entry.");
    }
}
