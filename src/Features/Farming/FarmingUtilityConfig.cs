/*
 * Declares the farming and water settings, binds them through the configuration-manager
 * integration, and releases them on reset. Gameplay values are passed through Sync, which
 * registers each with the server sync bridge so one value applies to everyone. The interface
 * toggles are bound without it, so each client keeps its own. The farming code shown checks each
 * entry for null before reading it and falls back to a default. Changing the pollination switch
 * queues a runtime update instead of applying it inline.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.Farming
{
    internal static class FarmingUtilityConfig
    {
        /// <summary>
        /// Each entry is null until Initialize binds it, and null again after Reset, so readers
        /// must check before using .Value.
        /// </summary>
        internal static ConfigEntry<float> WateringGrowthBonusSeconds;
        internal static ConfigEntry<float> WaterStructureWetDuration;
        internal static ConfigEntry<bool> EnableBeehivePollination;
        internal static ConfigEntry<float> BeehivePollinationRadius;
        internal static ConfigEntry<float> BeehiveGrowthSpeedBonusPercent;
        internal static ConfigEntry<bool> ShowPlantGrowthTime;
        internal static ConfigEntry<bool> ShowPlantBeeEffect;
        internal static ConfigEntry<bool> ShowPlantWateredStatus;
        internal static ConfigEntry<bool> ShowPlantPollinatedStatus;
        internal static ConfigEntry<bool> ShowBeehivePollinationRange;
        internal static ConfigEntry<bool> ShowPlantSpacingPlacementWarning;

        /// <summary>
        /// Does nothing without a plugin instance. The synced entries take descending order values
        /// 100 down to 96. The interface entries use fixed orders from 120 down to 70 in steps of
        /// 10.
        /// </summary>
        internal static void Initialize(Launch plugin)
        {
            if (plugin == null) return;
            int order = 100;
            // Wrapped in Sync, which adds it to the server sync bridge and returns the same entry
            // for assignment.
            WateringGrowthBonusSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water", "Watering Growth Bonus Seconds", 300f, "One-time growth progress granted when a planted sapling is hit by Water Bucket splash. Each Plant can receive this bonus only once.", order--, true, new AcceptableValueRange<float>(0f, 3600f), false, null, null, false));
            // Its 0–120 range matches the clamp the wet-structure RPC applies again when it reads
            // this value.
            WaterStructureWetDuration = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water", "Water Structure Wet Duration", 10f, "Seconds a Water Bucket splash keeps a WearNTear structure wet after extinguishing it. While wet, Fire Hazard cannot immediately reignite it.", order--, true, new AcceptableValueRange<float>(0f, 120f), false, null, null, false));

            // Only this entry has a change handler, attached at the end of Initialize.
            EnableBeehivePollination = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water", "Enable Beehive Pollination", true, "Saplings inside at least one beehive pollination radius grow faster. Multiple beehives never stack.", order--, false, null, false, null, null, false));
            BeehivePollinationRadius = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water", "Beehive Pollination Radius", 10f, "Pollination radius around each vanilla Beehive in metres. The same value drives gameplay and the hover range marker.", order--, true, new AcceptableValueRange<float>(1f, 50f), false, null, null, false));
            // Range 0–100 percent. Hover text uses 10 when this entry is null.
            BeehiveGrowthSpeedBonusPercent = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water", "Beehive Growth Speed Bonus Percent", 10f, "Continuous plant growth-speed bonus while a sapling is inside at least one beehive radius. Beehive bonuses do not stack.", order--, true, new AcceptableValueRange<float>(0f, 100f), true, "Beehive Growth Speed Bonus", null, false));
            // From here on entries skip Sync, so their values are not registered with the sync
            // bridge.
            ShowPlantBeeEffect = ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water - Interface", "Show Plant Bee Effect", true, "Display the locally rendered BeeEffect only while the Plant is receiving the Beehive pollination bonus. Requires the BeeEffect child on sapling_Cabbage_bal in the NORLAZO AssetBundle.", 120, false, null, false, null, null, false);
            ShowPlantGrowthTime = ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water - Interface", "Show Plant Growth Time", true, "Show the remaining Plant growth time on Plant hover text.", 110, false, null, false, null, null, false);
            ShowPlantWateredStatus = ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water - Interface", "Show Plant Watered Status", true, "Show Watered: Yes/No on Plant hover text.", 100, false, null, false, null, null, false);
            ShowPlantPollinatedStatus = ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water - Interface", "Show Plant Pollinated Status", true, "Show whether the Plant is currently inside a beehive pollination radius and display the configured growth bonus.", 90, false, null, false, null, null, false);
            ShowBeehivePollinationRange = ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water - Interface", "Show Beehive Pollination Range", true, "While hovering a Beehive, show a Workbench-style AreaMarker using the actual configured pollination radius.", 80, false, null, false, null, null, false);
            ShowPlantSpacingPlacementWarning = ConfigurationManagerIntegration.Bind(plugin.Config, "28 - Farming & Water - Interface", "Show Plant Spacing Placement Warning", true, "Tint a Plant placement ghost invalid/red when another planted crop is already inside its grow-space radius. Presentation only; NORLAZO does not snap plants or change vanilla placement rules.", 70, false, null, false, null, null, false);
            // Removing before adding attaches the handler at most once, even if Initialize runs
            // again.
            EnableBeehivePollination.SettingChanged -= PollinationSettingChanged;
            EnableBeehivePollination.SettingChanged += PollinationSettingChanged;
        }

        /// <summary>
        /// Passes the farming service callback to the coordinator's Request rather than calling it
        /// directly.
        /// </summary>
        private static void PollinationSettingChanged(object sender, System.EventArgs args)
        { SynchronizedConfigRuntimeCoordinator.Request(FarmingUtilityService.OnPollinationSettingChanged); }

        /// <summary>
        /// Returns its argument, so binding and registration fit in one assignment.
        /// </summary>
        private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry) { ServerSyncBridge.AddConfigEntry(entry); return entry; }

        /// <summary>
        /// The handler is detached before the entry is nulled, because after that no reference
        /// remains to unsubscribe from.
        /// </summary>
        internal static void Reset()
        {
            if (EnableBeehivePollination != null) EnableBeehivePollination.SettingChanged -= PollinationSettingChanged;
            WateringGrowthBonusSeconds = WaterStructureWetDuration = null; EnableBeehivePollination = null;
            BeehivePollinationRadius = BeehiveGrowthSpeedBonusPercent = null;
            ShowPlantGrowthTime = ShowPlantBeeEffect = ShowPlantWateredStatus = ShowPlantPollinatedStatus = ShowBeehivePollinationRange = ShowPlantSpacingPlacementWarning = null;
        }
    }
}
