using System;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Components;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Building
{
    /// <summary>
    /// Swaps the Smelter on each listed station prefab for a BrivovelConverter, copies its visuals
    /// and applies per-station defaults. It can run on every ZNetScene setup: a prefab that already
    /// has the converter only gets its defaults reapplied.
    /// </summary>
    public static class BrivovelConverterInstaller
    {
        /// <summary>
        /// Prefabs that should be configured as BrivovelConverter.
        /// </summary>
        public const string SAWMILL_PREFAB = "piece_sawmill_bal";
        public const string TANNING_PREFAB = "piece_leatherRack_bal";
        public const string STONEKILN_PREFAB = "StoneboundKiln_bal";
        public const string BOILER_PREFAB = "Boiler_bal";
        public const string OILPRESS_PREFAB = "oilpress_bal";

        /// <summary>
        /// Fuel item prefabs (ingredients used by those devices).
        /// </summary>
        public const string SAWMILL_FUEL_PREFAB = "SawBlade_bal";
        public const string TANNING_FUEL_PREFAB = "PatchworkBundle_bal";
        public const string STONEKILN_WOOD_PREFAB = "WoodBundle_bal";
        public const string STONEKILN_CLAY_PREFAB = "ClayBundle_bal";

        private const int SAWMILL_MAX_FUEL_ITEMS = 1; // requested: 1
        /// <summary>
        /// One blade at 100 uses per blade gives the sawmill 1 × 100 = 100 uses per full load.
        /// </summary>
        private const int SAWMILL_USES_PER_FUEL_ITEM = 100;
        private const int SAWMILL_MAX_ORE = 10;
        private const float SAWMILL_DEFAULT_SECONDS = 60f;
        /// <summary>
        /// With zero fuel items, DebugFuel never warns for the kiln, and its fuel item is cleared
        /// anyway.
        /// </summary>
        private const int STONEKILN_MAX_FUEL_ITEMS = 0; // requested: 0
        private const int STONEKILN_USES_PER_FUEL_ITEM = 100;
        private const int STONEKILN_MAX_ORE = 40;
        private const float STONEKILN_DEFAULT_SECONDS = 60f;
        private const int TANNING_MAX_FUEL_ITEMS = 25; // requested: 25
        /// <summary>
        /// 25 bundles at 1 use each give 25 uses per full rack.
        /// </summary>
        private const int TANNING_USES_PER_FUEL_ITEM = 1; // 1 item = 1 use
        private const int TANNING_MAX_ORE = 5;
        private const float TANNING_DEFAULT_SECONDS = 60f;

        public static void SetBrivovelConverter(ZNetScene zNetScene)
        {
            // Without the prefab list no station can be found, so setup stops before touching
            // anything.
            if (zNetScene == null || zNetScene.m_prefabs == null)
            {
                ModLog.Warning("[Brivovel] ZNetScene or prefabs list is null; cannot set up converters.");
                return;
            }

            // Built once so the five lookups below do not each scan the whole prefab list.
            var prefabsByName = BuildPrefabMap(zNetScene.m_prefabs);

            // Install BrivovelConverter into original station prefabs (those already instantiated by the system)
            SetupOneConverter(prefabsByName, SAWMILL_PREFAB, ApplySawmillDefaults);
            SetupOneConverter(prefabsByName, TANNING_PREFAB, ApplyTanningDefaults);
            SetupOneConverter(prefabsByName, STONEKILN_PREFAB, ApplyStoneboundKilnDefaults);
            SetupOneConverter(prefabsByName, BOILER_PREFAB, ApplyBoilerDefaults);
            SetupOneConverter(prefabsByName, OILPRESS_PREFAB, ApplyOilPressDefaults);
        }

        private static Dictionary<string, GameObject> BuildPrefabMap(List<GameObject> prefabs)
        {
            // Ordinal, so a prefab name must match exactly, including case.
            var prefabsByName = new Dictionary<string, GameObject>(StringComparer.Ordinal);
            for (int i = 0; i < prefabs.Count; i++)
            {
                GameObject prefab = prefabs[i];
                if (prefab == null)
                    continue;

                // first one wins (deterministic as prefabs list order is stable)
                // Why: avoid non-deterministic overwrites if multiple mods register the same prefab name.
                if (!prefabsByName.ContainsKey(prefab.name))
                    prefabsByName.Add(prefab.name, prefab);
            }

            return prefabsByName;
        }

        private static void SetupOneConverter(
            Dictionary<string, GameObject> prefabsByName,
            string stationPrefabName,
            Action<BrivovelConverter, Dictionary<string, GameObject>> applyDefaults)
        {
            // A missing station is logged and skipped, and the remaining stations still get
            // installed.
            if (!prefabsByName.TryGetValue(stationPrefabName, out GameObject stationPrefab) || stationPrefab == null)
            {
                ModLog.Warning($"[Brivovel] Station prefab '{stationPrefabName}' not found in ZNetScene.m_prefabs.");
                return;
            }

            BrivovelConverter conv = stationPrefab.GetComponent<BrivovelConverter>();
            if (conv != null)
            {
                // Why: On subsequent world loads, prefabs are rebuilt from the in-memory ZNetScene cache.
                // The component persists on the prefab, so Awake won't re-run — re-apply defaults here so
                // that any code change to ApplyXxxDefaults takes effect without requiring a game restart.
                applyDefaults?.Invoke(conv, prefabsByName);
                conv.prefabName = stationPrefabName;
                ModLog.Debug("Production",$"BrivovelConverter already present on '{stationPrefabName}'; canonical defaults refreshed.");
                return;
            }

            // Only prefabs that carry a Smelter are converted, because visuals and timing are
            // copied from it.
            Smelter smelter = stationPrefab.GetComponent<Smelter>();
            if (smelter == null)
            {
                ModLog.Warning($"[Brivovel] Station prefab '{stationPrefabName}' has no Smelter component to transfer from.");
                return;
            }

            ModLog.Debug("Production",$"Installing BrivovelConverter on '{stationPrefabName}'");
            TransferSmelterToBrivovelConverter(stationPrefab, smelter, prefabsByName, stationPrefabName, applyDefaults);
        }

        private static void TransferSmelterToBrivovelConverter(
            GameObject stationPrefab,
            Smelter smelter,
            Dictionary<string, GameObject> prefabsByName,
            string stationPrefabName,
            Action<BrivovelConverter, Dictionary<string, GameObject>> applyDefaults)
        {
            // The Smelter is still attached here, and it must stay until every field below has
            // been read. Reading it after DestroyImmediate would hit a destroyed object.
            BrivovelConverter conv = stationPrefab.AddComponent<BrivovelConverter>();

            // Try to wire in a custom fuel item (saw blade / patchwork bundle). Fallback to vanilla behaviour if missing.
            string fuelPrefabName = null;
            // Only the tanning rack and sawmill get a fuel item here. If the fuel prefab is
            // missing, m_fuelItem stays unset and DebugFuel warns later.
            if (stationPrefabName == TANNING_PREFAB) fuelPrefabName = TANNING_FUEL_PREFAB;
            else if (stationPrefabName == SAWMILL_PREFAB) fuelPrefabName = SAWMILL_FUEL_PREFAB;
            // Why: the other devices get their fuel setup from their own defaults.

            if (!string.IsNullOrEmpty(fuelPrefabName) && prefabsByName.TryGetValue(fuelPrefabName, out GameObject fuelPrefab) && fuelPrefab != null)
            {
                // If the prefab has no ItemDrop this is null, and DebugFuel reports it for
                // stations that take fuel.
                conv.m_fuelItem = fuelPrefab.GetComponent<ItemDrop>();
            }

            // Copy over visual/UI-related fields from Smelter (keeps model switches, tooltips, effects).
            // The add-ore animation duration is not inherited from Smelter: it is always disabled.
            conv.m_addOreAnimationDuration = 0f;

            conv.m_addOreSwitch = smelter.m_addOreSwitch;
            conv.m_addOreTooltip = smelter.m_addOreTooltip;
            conv.m_addWoodSwitch = smelter.m_addWoodSwitch;
            conv.m_emptyOreSwitch = smelter.m_emptyOreSwitch;
            conv.m_emptyOreTooltip = smelter.m_emptyOreTooltip;

            conv.m_animators = smelter.m_animators;
            conv.m_enabledObject = smelter.m_enabledObject;
            conv.m_disabledObject = smelter.m_disabledObject;
            conv.m_haveFuelObject = smelter.m_haveFuelObject;
            conv.m_haveOreObject = smelter.m_haveOreObject;
            conv.m_noOreObject = smelter.m_noOreObject;

            conv.m_outputPoint = smelter.m_outputPoint;
            conv.m_roofCheckPoint = smelter.m_roofCheckPoint;
            conv.m_requiresRoof = smelter.m_requiresRoof;
            conv.m_windmill = smelter.m_windmill;

            conv.m_smokeSpawner = smelter.m_smokeSpawner;
            conv.m_spawnStack = smelter.m_spawnStack;
            conv.m_oreAddedEffects = smelter.m_oreAddedEffects;
            conv.m_fuelAddedEffects = smelter.m_fuelAddedEffects;
            conv.m_produceEffects = smelter.m_produceEffects;

            conv.m_name = smelter.m_name;

            // A zero or negative smelter time falls back to 60 s. Every applyDefaults below
            // overwrites this value, so it only survives when applyDefaults is null.
            conv.m_defaultSecPerProduct = smelter.m_secPerProduct > 0 ? smelter.m_secPerProduct : 60f;

            // Remove the original Smelter so only our component drives behaviour.
            UnityEngine.Object.DestroyImmediate(smelter);

            // default values
            applyDefaults?.Invoke(conv, prefabsByName);

            // remember prefab name (helps for debug)
            conv.prefabName = stationPrefabName;
        }

        private static void DebugFuel(BrivovelConverter conv, string fuelItem)
        {
            // Warns only when the station accepts fuel but no fuel item was resolved, so the kiln
            // and oil press (max fuel 0) never warn.
            if (conv.m_maxFuel > 0 && conv.m_fuelItem == null)
                ModLog.Warning($"[Brivovel] {fuelItem} fuel item not found." + conv.m_name + " will not accept fuel.");
        }

        private static void ApplySawmillDefaults(BrivovelConverter conv, Dictionary<string, GameObject> prefabsByName)
        {
            // Requested semantics:
            // - max fuel = 1 fuel item
            // - max ore = 10
            conv.m_maxFuel = SAWMILL_MAX_FUEL_ITEMS;
            conv.m_usesPerBlade = SAWMILL_USES_PER_FUEL_ITEM;
            conv.m_maxOre = SAWMILL_MAX_ORE;
            conv.m_defaultSecPerProduct = SAWMILL_DEFAULT_SECONDS; // requested: 60s
            // Unlike the oil press, these tooltips always replace the ones copied from the
            // Smelter.
            conv.m_addOreTooltip = "$tag_sawmill_addWood";
            conv.m_emptyOreTooltip = "$tag_sawmill_pickupWood";
            DebugFuel(conv, SAWMILL_FUEL_PREFAB);
        }

        private static void ApplyStoneboundKilnDefaults(BrivovelConverter conv, Dictionary<string, GameObject> prefabsByName)
        {
            // Cleared explicitly so that a refresh on an existing converter also drops any earlier
            // fuel item.
            conv.m_fuelItem = null;
            conv.m_maxFuel = STONEKILN_MAX_FUEL_ITEMS;
            conv.m_usesPerBlade = STONEKILN_USES_PER_FUEL_ITEM;
            conv.m_maxOre = STONEKILN_MAX_ORE;
            conv.m_defaultSecPerProduct = STONEKILN_DEFAULT_SECONDS; // requested: 60s
        }

        private static void ApplyBoilerDefaults(BrivovelConverter conv, Dictionary<string, GameObject> prefabsByName)
        {
            // 900 s per product is 15 minutes.
            conv.m_maxFuel = 20;
            conv.m_usesPerBlade = 1;
            conv.m_maxOre = 1;
            conv.m_defaultSecPerProduct = 900;
            // If the map is null or has no usable "Wood", this is null, and DebugFuel warns
            // because max fuel is 20.
            conv.m_fuelItem = prefabsByName != null && prefabsByName.TryGetValue("Wood", out var woodPrefab) && woodPrefab != null
                              ? woodPrefab.GetComponent<ItemDrop>() : null;
            conv.m_addOreTooltip = "$tag_boiler_bal_add";
            conv.m_emptyOreTooltip = "$tag_boiler_bal_pickup";

            DebugFuel(conv, "Wood");
        }

        private static void ApplyOilPressDefaults(BrivovelConverter conv, Dictionary<string, GameObject> prefabsByName)
        {
            conv.m_maxFuel = 0;
            conv.m_usesPerBlade = 0;
            conv.m_fuelItem = null;
            conv.m_maxOre = 1;
            // 180 s per product is 3 minutes.
            conv.m_defaultSecPerProduct = 180;
            // Why: fall back to the smelter's hover verbs when no tooltip was carried over.
            if (string.IsNullOrEmpty(conv.m_addOreTooltip)) conv.m_addOreTooltip = "$piece_smelter_add";
            if (string.IsNullOrEmpty(conv.m_emptyOreTooltip)) conv.m_emptyOreTooltip = "$piece_smelter_empty";
        }

        private static void ApplyTanningDefaults(BrivovelConverter conv, Dictionary<string, GameObject> prefabsByName)
        {
            conv.m_maxFuel = TANNING_MAX_FUEL_ITEMS;
            conv.m_usesPerBlade = TANNING_USES_PER_FUEL_ITEM;
            conv.m_maxOre = TANNING_MAX_ORE;
            conv.m_defaultSecPerProduct = TANNING_DEFAULT_SECONDS; // requested: 60s
            conv.m_addOreTooltip = "$tag_leatherrack_addLeather";
            conv.m_emptyOreTooltip = "$tag_leatherrack_pickupLeather";
            DebugFuel(conv, TANNING_FUEL_PREFAB);
        }
    }
}
