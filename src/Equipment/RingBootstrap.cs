/*
 * Maps ring prefab names to a tier, a passive gem and a surge gem, and rewrites those prefabs'
 * shared item data in ObjectDB as Hands items with quality up to 4. It also creates one shared
 * "exhausted" status effect template and registers it with ObjectDB. Install does the full setup
 * on its first call; later calls only rebind the status factory, reapply the item settings and
 * re-register the template. Reset returns everything to the uninstalled state, so the next Install
 * rebuilds from scratch. TryGet finds an item's ring definition through a per-GameObject cache of
 * prefab names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Configuration;
using static Brivovel.Core.Launch;
using Brivovel.Status;

namespace Brivovel.Equipment
{
    public static class RingBootstrap
    {
        /// <summary>
        /// Set only after a full first Install completes, and cleared again by Reset.
        /// </summary>
        private static bool _installed;
        public static SE_RingExhausted GlobalExhaustedSE;

        /// <summary>
        /// Filled only by RegisterDefinitions; a repeat Install leaves its contents as they are.
        /// </summary>
        public static readonly Dictionary<string, RingDefinition> RingLookup = new Dictionary<string, RingDefinition>(System.StringComparer.Ordinal);

        private sealed class PrefabName
        {
            internal readonly string Value;
            internal PrefabName(GameObject prefab) { Value = prefab.name; }
        }

        /// <summary>
        /// The cache holds a name per prefab without keeping the GameObject alive. The name is read
        /// once at the first lookup, so a later rename is not seen until Reset replaces the table.
        /// </summary>
        private static ConditionalWeakTable<GameObject, PrefabName> PrefabNames = new ConditionalWeakTable<GameObject, PrefabName>();
        private static readonly ConditionalWeakTable<GameObject, PrefabName>.CreateValueCallback PrefabNameFactory =
            prefab => new PrefabName(prefab);

        public static void Install() { Install(ObjectDB.instance); }

        /// <summary>
        /// Returns quietly when odb is null. The first call creates the exhausted template,
        /// initializes the factory, registers the definitions and then configures the items, in
        /// that order.
        /// </summary>
        public static void Install(ObjectDB odb)
        {
            if (odb == null) return;
            if (_installed)
            {
                RingStatusFactory.Rebind(odb);
                ConfigureRingItems(odb);
                EnsureStatusPresent(odb, GlobalExhaustedSE);
                return;
            }

            EnsureGlobalExhaustedSE(odb);
            RingStatusFactory.Initialize(odb);
            RegisterDefinitions();
            ConfigureRingItems(odb);
            _installed = true;
            if (UnboundConfig.FullDiagnosticsEnabled)
                ModLog.Debug("Rings", "Canonical Q1-Q4 ring definitions registered: " + RingLookup.Count);
        }

        /// <summary>
        /// Registers 18 rings over tiers 1 to 7; a ring may use the same gem for both its passive
        /// and its surge.
        /// </summary>
        private static void RegisterDefinitions()
        {
            RingLookup.Clear();
            Add("RingBronzeRuby_bal", 1, GemType.Ruby, GemType.Ruby);
            Add("RingBellOpal_bal", 2, GemType.Opal, GemType.Opal);
            Add("RingNickelEmeraldOpal_bal", 2, GemType.Emerald, GemType.Opal);
            Add("RingIronOnyx_bal", 3, GemType.Onyx, GemType.Onyx);
            Add("RingCrystalSilver_bal", 3, GemType.Crystal, GemType.Crystal);
            Add("RingBlackmetalRubyEmerald_bal", 4, GemType.Ruby, GemType.Emerald);
            Add("RingBlackmetalOpalSapphire_bal", 4, GemType.Opal, GemType.Sapphire);
            Add("RingBlackmetalOnyxAmethyst_bal", 4, GemType.Onyx, GemType.Amethyst);
            Add("RingErythiumBorax_bal", 5, GemType.Borax, GemType.Borax);
            Add("RingThoriumDiamond_bal", 5, GemType.Diamond, GemType.Diamond);
            Add("RingCarapaceEmeraldAmethyst_bal", 5, GemType.Emerald, GemType.Amethyst);
            Add("RingFlametalRed_bal", 6, GemType.GemRed, GemType.GemRed);
            Add("RingFlametalBlue_bal", 6, GemType.GemBlue, GemType.GemBlue);
            Add("RingFlametalGreen_bal", 6, GemType.GemGreen, GemType.GemGreen);
            Add("RingGoldGrimvarnSolryth_bal", 7, GemType.Grimvarn, GemType.Solryth);
            Add("RingGoldSolrythVeydris_bal", 7, GemType.Solryth, GemType.Veydris);
            Add("RingGoldVeydrisDraumyx_bal", 7, GemType.Veydris, GemType.Draumyx);
            Add("RingGoldDraumyxGrimvarn_bal", 7, GemType.Draumyx, GemType.Grimvarn);
        }

        private static void Add(string prefabId, int tier, GemType passive, GemType surge)
        {
            // The surge type is always Buff, and a repeated prefabId overwrites the earlier
            // definition.
            RingLookup[prefabId] = new RingDefinition(prefabId, tier, passive, surge, SurgeType.Buff);
        }

        /// <summary>
        /// Prefabs not yet in ObjectDB are logged once per name and skipped, so a later Install can
        /// configure them once they appear. Name keys are lowercased, so "RingBronzeRuby_bal"
        /// becomes "$tag_ringbronzeruby_bal". Armor, durability use and the equip status effect are
        /// all turned off.
        /// </summary>
        private static void ConfigureRingItems(ObjectDB odb)
        {
            foreach (var kvp in RingLookup)
            {
                GameObject prefab = odb.GetItemPrefab(kvp.Key);
                var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                {
                    ModLog.DebugOnce("ring-prefab-missing:" + kvp.Key, "Equipment",
                        "Canonical ring prefab is pending/missing from ObjectDB: '" + kvp.Key + "'.");
                    continue;
                }
                var shared = itemDrop.m_itemData.m_shared;
                string key = kvp.Key.ToLowerInvariant();
                shared.m_name = "$tag_" + key;
                shared.m_description = "$tag_" + key + "_description";
                shared.m_itemType = ItemDrop.ItemData.ItemType.Hands;
                shared.m_maxQuality = 4;
                shared.m_armor = 0.0f;
                shared.m_armorPerLevel = 0.0f;
                shared.m_useDurability = false;
                shared.m_equipStatusEffect = null;
            }
        }

        /// <summary>
        /// Returns false for an item without a drop prefab. Otherwise it looks up the cached prefab
        /// name in RingLookup.
        /// </summary>
        internal static bool TryGet(ItemDrop.ItemData item, out RingDefinition definition)
        {
            definition = null;
            if (item == null || item.m_dropPrefab == null) return false;
            string name = PrefabNames.GetValue(item.m_dropPrefab, PrefabNameFactory).Value;
            return RingLookup.TryGetValue(name, out definition);
        }

        /// <summary>
        /// Disabling only reapplies the item settings; it does not clear definitions or reset
        /// state.
        /// </summary>
        internal static void SetRuntimeEnabled(ObjectDB odb, bool enabled)
        {
            if (enabled)
            {
                Install(odb);
                return;
            }
            if (odb != null) ConfigureRingItems(odb);
        }

        internal static void Reset()
        {
            _installed = false;
            PrefabNames = new ConditionalWeakTable<GameObject, PrefabName>();
            RingLookup.Clear();
            RingStatusFactory.Reset();
            GlobalExhaustedSE = null;
        }

        /// <summary>
        /// Builds the template once with a 60-second ttl and keeps it across calls, but registers
        /// it with the given ObjectDB on every call.
        /// </summary>
        private static void EnsureGlobalExhaustedSE(ObjectDB odb)
        {
            if (GlobalExhaustedSE == null)
            {
                var se = ScriptableObject.CreateInstance<SE_RingExhausted>();
                se.name = "SE_RingExhausted";
                se.m_name = "$tag_status_ringexhausted_bal";
                se.m_tooltip = "$tag_status_ringexhausted_tooltip_bal";
                se.m_icon = null;
                se.m_ttl = 60f;
                se.m_cooldownIcon = true;
                GlobalExhaustedSE = se;
            }
            EnsureStatusPresent(odb, GlobalExhaustedSE);
        }

        /// <summary>
        /// Returns null before Install has created the template. Otherwise it returns a new copy
        /// with the caller's cooldown and icon set on that copy only.
        /// </summary>
        public static SE_RingExhausted CreateExhaustedInstance(float cooldown, Sprite icon)
        {
            if (GlobalExhaustedSE == null) return null;
            var inst = Object.Instantiate(GlobalExhaustedSE);
            inst.dynamicTTL = cooldown;
            inst.dynamicIcon = icon;
            return inst;
        }

        private static void EnsureStatusPresent(ObjectDB odb, StatusEffect effect)
        {
            if (odb == null || effect == null) return;
            databaseAddMethods.AddStatusEffects(odb, new[] { effect });
        }
    }
}
