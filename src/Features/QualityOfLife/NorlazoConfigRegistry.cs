/*
 * Binds the server-synced config entries for corpse-run and mushroom/status-refresh features. Each
 * Initialize binds its entries through ConfigurationManagerIntegration and registers them with
 * ServerSyncBridge. Some entries get SettingChanged handlers that do not act at once: each one
 * hands a reconcile method to SynchronizedConfigRuntimeCoordinator.Request. The matching
 * ResetConfig detaches those handlers, so binding again does not stack them.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using Brivovel.Features.QualityOfLife;
using Brivovel.Features.Survival;
using System;

namespace Brivovel.Features.QualityOfLife;

internal static class NorlazoCorpseRunConfig
{
    internal static ConfigEntry<bool> Enable;
    internal static ConfigEntry<bool> EnableSmartCorpseRunBuff;
    internal static ConfigEntry<bool> EnableSmartTombStoneWeightCheck;
    internal static ConfigEntry<ItemsToCheck> WhichItemsToCheck;
    /// <summary>
    /// Active is false until Initialize has bound Enable, so code that checks it before setup
    /// treats the corpse-run feature as off.
    /// </summary>
    internal static bool Active => Enable != null && Enable.Value;

    internal static void Initialize(Launch plugin)
    {
        // Handlers from an earlier Initialize are detached first, so calling Initialize again does
        // not leave two Changed subscriptions on entries that are bound again.
        ResetConfig();
        var config = plugin.Config;
        Enable = ConfigurationManagerIntegration.Bind(config, "27 - Quality of Life - Corpse Run", "Enable Smarter Corpse Run", true, "Master toggle for smarter tombstone retrieval and its carry weight adjustments.", 30, false, null, false, null, null, false);
        EnableSmartCorpseRunBuff = ConfigurationManagerIntegration.Bind(config, "27 - Quality of Life - Corpse Run", "Dynamic Corpse Run Weight", true, "Adjust carry capacity when regaining equipped utility items.", 29, false, null, false, null, null, false);
        EnableSmartTombStoneWeightCheck = ConfigurationManagerIntegration.Bind(config, "27 - Quality of Life - Corpse Run", "Tombstone Weight Check", true, "Allow taking grave contents when recoverable gear increases carrying capacity.", 28, false, null, false, null, null, false);
        WhichItemsToCheck = ConfigurationManagerIntegration.Bind(config, "27 - Quality of Life - Corpse Run", "Carry Weight Item Types", ItemsToCheck.AllEquippableItems, "Which equipable types contribute to estimated carry capacity.", 26, false, null, false, null, null, false);
        // Registering with the sync bridge lets these entries take values from a server rather
        // than only from the local file.
        ServerSyncBridge.AddConfigEntry(Enable);
        ServerSyncBridge.AddConfigEntry(EnableSmartCorpseRunBuff);
        ServerSyncBridge.AddConfigEntry(EnableSmartTombStoneWeightCheck);
        ServerSyncBridge.AddConfigEntry(WhichItemsToCheck);
        // Only these three entries trigger GraveRecoveryService.ReconcileConfig when they change.
        Enable.SettingChanged += Changed;
        EnableSmartCorpseRunBuff.SettingChanged += Changed;
        WhichItemsToCheck.SettingChanged += Changed;
    }

    private static void Changed(object sender, EventArgs args)
    {
        // The reconcile is passed to the coordinator rather than called here, so the coordinator
        // decides when it runs.
        SynchronizedConfigRuntimeCoordinator.Request(GraveRecoveryService.ReconcileConfig);
    }

    internal static void ResetConfig()
    {
        // Each entry is checked for null because ResetConfig can run before Initialize has bound
        // anything.
        if (Enable != null) Enable.SettingChanged -= Changed;
        if (EnableSmartCorpseRunBuff != null) EnableSmartCorpseRunBuff.SettingChanged -= Changed;
        if (WhichItemsToCheck != null) WhichItemsToCheck.SettingChanged -= Changed;
    }
}

internal static class CaveMushroomStatusConfig
{
    internal static ConfigEntry<bool> CaveBlueMushroom;
    internal static ConfigEntry<bool> RefreshStatusAfterTeleport;
    internal static ConfigEntry<bool> RefreshStatusAfterSpawn;

    internal static void Initialize(Launch plugin)
    {
        CaveBlueMushroom = ConfigurationManagerIntegration.Bind(plugin.Config,
            "27 - Quality of Life - Mushrooms", "Plant Blue Mushroom In Caves", true,
            "Like ObtainableBlueMushrooms: allow NORLAZO's sapling_MushroomBlue_bal to be cultivated in Mountain interiors.", 20, false, null, false, null, null, false);
        RefreshStatusAfterTeleport = ConfigurationManagerIntegration.Bind(plugin.Config,
            "27 - Quality of Life - Status Refresh", "Reevaluate Status After Teleport", true,
            "Re-run native environmental status rules after teleport completion; never blindly delete existing effects.", 20, false, null, false, null, null, false);
        RefreshStatusAfterSpawn = ConfigurationManagerIntegration.Bind(plugin.Config,
            "27 - Quality of Life - Status Refresh", "Reevaluate Status After Reconnect", true,
            "Re-run environment evaluation after loading character and restoring persisted effects.", 19, false, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(CaveBlueMushroom);
        // Removing the handler before adding it keeps exactly one subscription even if Initialize
        // runs more than once.
        CaveBlueMushroom.SettingChanged -= OnCultivationChanged;
        CaveBlueMushroom.SettingChanged += OnCultivationChanged;
    }

    private static void OnCultivationChanged(object sender, EventArgs args)
    {
        SynchronizedConfigRuntimeCoordinator.Request(NorlazoBlueMushroomCultivation.Reconcile);
    }

    internal static void ResetConfig()
    {
        if (CaveBlueMushroom != null) CaveBlueMushroom.SettingChanged -= OnCultivationChanged;
    }
}
