/*
 * Builds and caches ring-gem status effects, maps item prefabs to prefab IDs, runs player setup
 * per scene, and clones tamed minion prefabs. RingStatusFactory turns GemLibrary data into
 * SE_Stats objects keyed by gem, clamped quality and surge flag, and registers each one with the
 * ObjectDB it was given through Initialize or Rebind. EquipmentRuntime keeps a weak per-GameObject
 * name cache and a shared-name-to-prefab-ID map, and a name stops resolving once a second prefab
 * claims it. EquipmentPlayerSetupService sets up the Player prefab's resistances once per
 * ZNetScene instance and reconciles inventory on every spawn. EquipmentRuntime.Shutdown and the
 * various Reset methods clear this static state, so a later session rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using RuntimeFeature = Brivovel.Core.Configuration.RuntimeFeature;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
namespace Brivovel.Equipment
{
    /// <summary>
    /// Creates one SE_Stats per gem, quality and passive-or-surge combination on first request,
    /// then returns that same instance on later requests.
    /// </summary>
    internal static class RingStatusFactory
    {
        /// <summary>
        /// The database that new effects are registered with and that icons are looked up in. While
        /// it is null, effects are still built, but they get no icon and are not registered.
        /// </summary>
        private static ObjectDB _db;
        /// <summary>
        /// Holds passives and surges together; the Surge flag in the key is what lets the removal
        /// methods tell them apart.
        /// </summary>
        private static readonly Dictionary<Key, SE_Stats> Cache = new Dictionary<Key, SE_Stats>();

        internal static void Initialize(ObjectDB db)
        {
            // A null database is ignored, so an earlier valid one stays in use.
            if (db == null) return;
            _db = db;
        }

        internal static SE_Stats GetPassive(GemType gem, int quality)
        {
            return Get(gem, quality, false);
        }

        internal static SE_Stats GetSurge(GemType gem, int quality)
        {
            return Get(gem, quality, true);
        }

        /// <summary>
        /// Removes only passives that this factory created. The effect whose name hash equals
        /// retainHash is skipped, so a caller can swap every other passive out while keeping the
        /// current one active.
        /// </summary>
        internal static void RemoveAllPassives(SEMan seman, int retainHash = 0)
        {
            if (seman == null) return;
            foreach (KeyValuePair<Key, SE_Stats> kvp in Cache)
            {
                if (kvp.Key.Surge || kvp.Value == null) continue;
                int nameHash = kvp.Value.NameHash();
                // Compares by name hash, so an effect is kept only when its name matches; being
                // the same instance does not matter.
                if (nameHash == retainHash) continue;
                if (seman.HaveStatusEffect(nameHash))
                    seman.RemoveStatusEffect(nameHash, false);
            }
        }

        /// <summary>
        /// Removes every cached surge from the given manager. Surges have no counterpart to the
        /// retain argument, so none is spared.
        /// </summary>
        internal static void RemoveAllSurges(SEMan seman)
        {
            if (seman == null) return;
            foreach (KeyValuePair<Key, SE_Stats> kvp in Cache)
            {
                if (!kvp.Key.Surge || kvp.Value == null) continue;
                int nameHash = kvp.Value.NameHash();
                if (seman.HaveStatusEffect(nameHash))
                    seman.RemoveStatusEffect(nameHash, false);
            }
        }

        /// <summary>
        /// Re-registers every effect already cached with a new database. Effects built while _db
        /// was null, or before a database change, get registered this way; Get only registers the
        /// effects it creates.
        /// </summary>
        internal static void Rebind(ObjectDB db)
        {
            if (db == null) return;
            _db = db;
            foreach (SE_Stats se in Cache.Values)
                if (se != null)
                    Brivovel.Core.Launch.databaseAddMethods.AddStatusEffects(db, new StatusEffect[] { se });
        }

        /// <summary>
        /// Drops the cached instances and the database reference, so the next Get builds fresh
        /// effects. Effects still active on a character are not removed here.
        /// </summary>
        internal static void Reset()
        {
            Cache.Clear();
            _db = null;
        }

        private static SE_Stats Get(GemType gem, int quality, bool surge)
        {
            // Quality is forced into 1..4 before it becomes part of the key. A request for 0 and a
            // request for 1 therefore share one cache entry, and 7 maps to 4.
            int q = Mathf.Clamp(quality, 1, 4);
            Key key = new Key { Gem = gem, Quality = q, Surge = surge };
            // A cache hit returns at once. An effect built while _db was null keeps its null icon
            // until Reset clears the cache.
            if (Cache.TryGetValue(key, out SE_Stats existing)) return existing;
            // Surges always use the Buff variant from GemLibrary. Other surge types never reach
            // this cache.
            GemEffect effect = surge
                ? GemLibrary.GetSurge(gem, q, SurgeType.Buff)
                : GemLibrary.GetPassive(gem, q);
            // A missing library entry is not cached, so the lookup is tried again on every call.
            if (effect == null) return null;

            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            // The object name combines gem, kind and clamped quality, so it is unique for each
            // cache key. For example, a surge gem at quality 3 gets a name ending in
            // "_Surge_Buff_Q3".
            se.name = "SE_RingGem_" + gem + (surge ? "_Surge_Buff_Q" : "_Passive_Q") + q;
            se.m_name = effect.Name;
            se.m_tooltip = effect.BuildTooltip();
            // Only surges get a duration from the effect; passives get 0.
            se.m_ttl = surge ? effect.Duration : 0f;
            se.m_icon = ResolveGemIcon(gem);
            ApplyEffect(se, effect);
            // The effect is added to the cache before it is registered, so a cached entry exists
            // even if no database is set.
            Cache.Add(key, se);
            if (_db != null)
                Brivovel.Core.Launch.databaseAddMethods.AddStatusEffects(_db, new StatusEffect[] { se });
            return se;
        }


        /// <summary>
        /// Takes the first icon of the gem's item prefab in the current database. It returns null
        /// when there is no database, no prefab ID, no prefab, no ItemDrop or an empty icon array.
        /// </summary>
        private static Sprite ResolveGemIcon(GemType gem)
        {
            if (_db == null) return null;
            string prefabId = GemLibrary.GetPrefabId(gem);
            GameObject prefab = !string.IsNullOrEmpty(prefabId) ? _db.GetItemPrefab(prefabId) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null && drop.m_itemData.m_shared.m_icons != null && drop.m_itemData.m_shared.m_icons.Length > 0
                ? drop.m_itemData.m_shared.m_icons[0]
                : null;
        }
        /// <summary>
        /// Copies the GemEffect numbers onto SE_Stats fields. Additive bonuses are stored as
        /// multipliers of 1 plus the bonus, so a DamageBoost of 0.1 gives m_damageModifier 1.1.
        /// </summary>
        private static void ApplyEffect(SE_Stats se, GemEffect effect)
        {
            if (se == null || effect == null) return;
            se.m_damageModifier = 1f + effect.DamageBoost;
            // The damage multiplier is applied to all attack skills only when the boost is
            // non-zero beyond a 0.0001 tolerance. For example, 0.1 selects All and 0 selects None.
            se.m_modifyAttackSkill = Math.Abs(effect.DamageBoost) > 0.0001f
                ? Skills.SkillType.All
                : Skills.SkillType.None;
            se.m_speedModifier = effect.SpeedBoost;
            se.m_healthRegenMultiplier = 1f + effect.HealthRegen;
            se.m_staminaRegenMultiplier = 1f + effect.StaminaRegen;
            se.m_eitrRegenMultiplier = 1f + effect.EitrRegen;
            se.m_adrenalineUpFront = effect.AdrenalineUpFront;
            se.m_staminaUpFront = effect.StaminaUpFront;
            se.m_eitrUpFront = effect.EitrUpFront;
            se.m_addArmor = effect.ArmorBonus;
            se.m_armorMultiplier = effect.ArmorMultiplier;
            se.m_jumpStaminaUseModifier = effect.JumpStaminaUseModifier;
            se.m_attackStaminaUseModifier = effect.AttackStaminaUseModifier;
            se.m_blockStaminaUseModifier = effect.BlockStaminaUseModifier;
            se.m_dodgeStaminaUseModifier = effect.DodgeStaminaUseModifier;
            se.m_runStaminaUseModifier = effect.RunStaminaUseModifier;
            se.m_swimStaminaUseModifier = effect.SwimStaminaUseModifier;
            se.m_sneakStaminaUseModifier = effect.SneakStaminaUseModifier;
            // m_mods is replaced only when the effect lists resistances. Otherwise the field keeps
            // the value the new instance started with.
            if (effect.Resistances.Count > 0)
            {
                se.m_mods = new List<HitData.DamageModPair>();
                foreach (KeyValuePair<HitData.DamageType, HitData.DamageModifier> kvp in effect.Resistances)
                {
                    se.m_mods.Add(new HitData.DamageModPair { m_type = kvp.Key, m_modifier = kvp.Value });
                }
            }
        }
        /// <summary>
        /// The cache key. Equals compares all three fields, so a passive and a surge of the same
        /// gem and quality never collide.
        /// </summary>
        private struct Key : IEquatable<Key>
        {
            internal GemType Gem;
            internal int Quality;
            internal bool Surge;
            public bool Equals(Key other)
            {
                return Gem == other.Gem && Quality == other.Quality && Surge == other.Surge;
            }
            public override bool Equals(object obj)
            {
                return obj is Key && Equals((Key)obj);
            }
            public override int GetHashCode()
            {
                unchecked
                {
                    // Mixes the fields with multipliers and XOR; unchecked lets the arithmetic
                    // wrap. For example, a gem with enum value 2, quality 3 and surge set gives
                    // 794 ^ 51 ^ 1 = 808.
                    return ((int)Gem * 397) ^ (Quality * 17) ^ (Surge ? 1 : 0);
                }
            }
        }
    }
    /// <summary>
    /// Splits player spawn work into two parts: setup done once per scene instance, and
    /// reconciliation done on every spawn.
    /// </summary>
    internal static class EquipmentPlayerSetupService
    {
        /// <summary>
        /// The scene in which the one-time setup last ran. Comparing by reference means a newly
        /// created ZNetScene triggers the setup again.
        /// </summary>
        private static ZNetScene _sceneWithPlayerSetup;
        internal static void Reset()
        {
            _sceneWithPlayerSetup = null;
        }

        internal static void OnPlayerSpawned(Player playerInstance)
        {
            // Does nothing while the Equipment feature is disabled.
            if (playerInstance == null || !FeatureGate.Enabled(RuntimeFeature.Equipment)) return;
            ZNetScene scene = ZNetScene.instance;
            // Changes the Player prefab, not the spawned instance. Because of that, it runs once
            // per scene and later spawns skip it.
            if (scene != null && !ReferenceEquals(_sceneWithPlayerSetup, scene))
            {
                GameObject player = ContentResolver.FindPrefab("Player");
                if (player != null) PlayerResistanceService.Apply(player);
                QuarryStrikeService.ReconcileAfterLateEquipmentChanges();
                // The scene is marked only after the setup steps, so an exception in those steps
                // means the setup is tried again on the next spawn.
                _sceneWithPlayerSetup = scene;
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("Lifecycle", "First-player setup completed for current ZNetScene.");
            }
            // Runs on every spawn, including respawns in the same scene.
            AccessoryItemService.ReconcileLocalPlayerInventory(playerInstance);
            Brivovel.Crafting.PickaxeFixService.VerifyAndReapplyIfChanged();
        }
    }
    /// <summary>
    /// Resolves the prefab ID behind an item, either from its drop prefab's name or, as a fallback,
    /// from its shared display name.
    /// </summary>
    public static class EquipmentRuntime
    {
        /// <summary>
        /// A weak table keyed by GameObject, so cached identities do not keep destroyed prefabs
        /// alive. The field is not readonly because ResetIdentityMappings replaces it.
        /// </summary>
        private static ConditionalWeakTable<GameObject, PrefabIdentity> PrefabIdentities = new ConditionalWeakTable<GameObject, PrefabIdentity>();
        private static readonly ConditionalWeakTable<GameObject, PrefabIdentity>.CreateValueCallback
            PrefabIdentityFactory = delegate(GameObject prefab) { return new PrefabIdentity(prefab); };
        /// <summary>
        /// Maps shared item names to normalized prefab IDs. A name leaves this map once two
        /// different prefabs claim it.
        /// </summary>
        public static readonly Dictionary<string, string> tagNameMapping = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Shared names seen for more than one prefab. Once a name is added, it is never mapped
        /// again until ResetIdentityMappings runs.
        /// </summary>
        private static readonly HashSet<string> AmbiguousTagNames = new HashSet<string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, string> AmbiguousTagDetails = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// The ambiguity count at the last summary, so a summary is logged only when new collisions
        /// appear.
        /// </summary>
        private static int _lastReportedAmbiguousTagCount;

        /// <summary>
        /// Returns the prefab name as it was when first cached, without normalizing it.
        /// TryGetPrefabId returns the normalized form instead.
        /// </summary>
        internal static string GetExactPrefabId(GameObject prefab)
        {
            return prefab != null
                ? PrefabIdentities.GetValue(prefab, PrefabIdentityFactory).Raw
                : null;
        }

        /// <summary>
        /// Records which prefab a shared name belongs to. Call it for each item prefab; collisions
        /// are detected across those calls.
        /// </summary>
        internal static void RegisterPrefabIdentity(GameObject prefab, ItemDrop drop)
        {
            if (prefab == null || string.IsNullOrEmpty(prefab.name) ||
                drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return;
            string prefabId = ResistanceUtils.NormalizePrefabId(prefab.name);
            if (EquipmentIgnoreWeaponIds.ShouldIgnore(prefabId)) return;
            string sharedName = drop.m_itemData.m_shared.m_name;
            // A name already marked ambiguous is rejected here, so a third prefab cannot bring the
            // mapping back.
            if (string.IsNullOrEmpty(prefabId) || string.IsNullOrEmpty(sharedName) || AmbiguousTagNames.Contains(sharedName)) return;
            if (tagNameMapping.TryGetValue(sharedName, out string existing))
            {
                // Registering the same prefab twice under one name is harmless.
                if (string.Equals(existing, prefabId, StringComparison.Ordinal)) return;
                // A second, different prefab for the same name removes the mapping and marks the
                // name ambiguous. For example, prefabs A and B that both use one shared name leave
                // that name unresolvable by name.
                tagNameMapping.Remove(sharedName);
                AmbiguousTagNames.Add(sharedName);
                AmbiguousTagDetails[sharedName] = "sharedName='" + sharedName + "', existingPrefab='" + existing + "', candidatePrefab='" + prefabId + "'";
                ModLog.Debug("EquipmentIdentity", "shared-name compatibility fallback disabled for ambiguous " + AmbiguousTagDetails[sharedName] + ". Canonical prefab IDs remain authoritative.");
                return;
            }
            tagNameMapping.Add(sharedName, prefabId);
        }

        /// <summary>
        /// Prefers the drop prefab's own name. If a drop prefab is present and its name is not
        /// empty, the result comes from that name alone, and the shared-name map is not used even
        /// when normalizing yields an empty ID.
        /// </summary>
        internal static bool TryGetPrefabId(ItemDrop.ItemData item, out string prefabId)
        {
            prefabId = null;
            if (item == null) return false;
            if (item.m_dropPrefab != null)
            {
                PrefabIdentity identity = PrefabIdentities.GetValue(item.m_dropPrefab, PrefabIdentityFactory);
                if (!string.IsNullOrEmpty(identity.Raw))
                {
                    prefabId = identity.Normalized;
                    return !string.IsNullOrEmpty(prefabId);
                }
            }
            // The fallback path: it fails for items with no shared name and for names marked
            // ambiguous.
            if (item.m_shared == null || string.IsNullOrEmpty(item.m_shared.m_name)
                || AmbiguousTagNames.Contains(item.m_shared.m_name)) return false;
            if (!tagNameMapping.TryGetValue(item.m_shared.m_name, out prefabId)) return false;
            // Normalizes again, so the returned ID is normalized however the map was filled.
            prefabId = ResistanceUtils.NormalizePrefabId(prefabId);
            return !string.IsNullOrEmpty(prefabId);
        }

        public static void Initialize(ConfigFile config)
        {
            ModLog.DiagnosticInfo("Equipment", "RalneZo 2.1.1 equipment module initialized.");
        }

        /// <summary>
        /// Logs only under full diagnostics, and only when the ambiguity count has grown since the
        /// last report. Repeated calls with no new collisions stay silent.
        /// </summary>
        internal static void LogIdentityAmbiguitySummary(string phase)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled) return;
            int count = AmbiguousTagNames.Count;
            if (count <= _lastReportedAmbiguousTagCount) return;
            // The count is recorded before the report is written, so a failed write is not retried
            // for the same count.
            _lastReportedAmbiguousTagCount = count;
            string reportSuffix = string.Empty;
            string reportPath = WriteIdentityAmbiguityReport();
            if (!string.IsNullOrEmpty(reportPath)) reportSuffix = " Full detail report: " + reportPath;
            ModLog.DiagnosticInfo("Equipment", "Shared-name compatibility fallback disabled for " + count + " ambiguous shared name(s)" + (string.IsNullOrEmpty(phase) ? "." : " after " + phase + ".") +
                " Canonical prefab IDs remain authoritative; individual collisions are available at Debug level." + reportSuffix);
        }

        /// <summary>
        /// Writes every collision detail, overwriting any earlier file, in UTF-8 without a byte
        /// order mark. It returns the file path, or an empty string on failure.
        /// </summary>
        private static string WriteIdentityAmbiguityReport()
        {
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                string path = DiagnosticReportPaths.GetPath("NORLAZO_EquipmentIdentityAmbiguities.txt");
                List<string> names = new List<string>(AmbiguousTagDetails.Keys);
                // Ordinal sorting keeps the line order stable between runs, whatever order
                // registration happened in.
                names.Sort(StringComparer.Ordinal);
                using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(false)))
                {
                    writer.WriteLine("NORLAZO EQUIPMENT SHARED-NAME AMBIGUITY REPORT");
                    writer.WriteLine("Canonical prefab IDs remain authoritative. Shared-name fallback is disabled only for the entries below.");
                    writer.WriteLine("Count=" + names.Count);
                    writer.WriteLine();
                    for (int i = 0; i < names.Count; i++) writer.WriteLine(AmbiguousTagDetails[names[i]]);
                }
                return path;
            }
            catch (Exception ex)
            {
                // The warning is keyed so it is logged once, even if writing fails repeatedly.
                ModLog.WarningOnce("equipment-identity-report-write-failed", "equipment identity ambiguity report could not be written; canonical prefab IDs remain active: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Clears every identity cache and resets the report counter, so a later session can
        /// register names freshly and report ambiguities from zero.
        /// </summary>
        internal static void ResetIdentityMappings()
        {
            PrefabIdentities = new ConditionalWeakTable<GameObject, PrefabIdentity>();
            tagNameMapping.Clear();
            AmbiguousTagNames.Clear();
            AmbiguousTagDetails.Clear();
            _lastReportedAmbiguousTagCount = 0;
        }

        /// <summary>
        /// Resets the visual, identity, configuration, tier, interface-cache and player-setup
        /// state. RingStatusFactory is not reset here.
        /// </summary>
        public static void Shutdown()
        {
            EquipmentVisualService.Shutdown();
            ResetIdentityMappings();
            EquipmentConfigurationReconcileService.Reset();
            EquipmentTierConfigService.Reset();
            Brivovel.Features.Interface.InterfacePerformanceCache.Reset();
            EquipmentPlayerSetupService.Reset();
            ShaderReplacment.debug = false;
        }

        /// <summary>
        /// Compares the shared item name exactly and case-sensitively against a single localization
        /// token.
        /// </summary>
        public static bool IsHarpoon(ItemDrop.ItemData.SharedData shared)
        {
            return shared != null && shared.m_name == "$item_spear_chitin";
        }

        /// <summary>
        /// The name of one prefab, taken once when the entry is first created. Renaming the
        /// GameObject afterwards does not change the cached values.
        /// </summary>
        private sealed class PrefabIdentity
        {
            internal readonly string Raw;
            internal readonly string Normalized;
            internal PrefabIdentity(GameObject prefab)
            {
                Raw = prefab.name;
                Normalized = ResistanceUtils.NormalizePrefabId(Raw);
            }
        }
    }
    /// <summary>
    /// Each Create method returns the existing minion prefab if one is found by name. Otherwise it
    /// clones a source creature and adjusts it, so repeated calls do not clone twice.
    /// </summary>
    internal static class EquipmentMinionFactory
    {
        /// <summary>
        /// Adds a food to a monster's consume list without adding it twice. A missing food prefab
        /// is skipped, and a warning is logged only under full diagnostics.
        /// </summary>
        internal static void AddConsumeFood(MonsterAI monsterAI, string name)
        {
            if (monsterAI == null || string.IsNullOrEmpty(name)) return;
            GameObject go = ContentResolver.FindPrefab(name);
            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Warning("[Minion] Consume item prefab missing: " + name);
                return;
            }
            // Creates the list on first use, so the clone's existing list is kept when there is
            // one.
            if (monsterAI.m_consumeItems == null) monsterAI.m_consumeItems = new List<ItemDrop>();
            if (!monsterAI.m_consumeItems.Contains(drop)) monsterAI.m_consumeItems.Add(drop);
        }

        internal static GameObject CreateTentacleMinion()
        {
            // The tentacle clone gets only a faction and health change. It is given no Tameable.
            GameObject orgGo = ContentResolver.FindPrefab("tentacle_minion");
            if (orgGo != null) return orgGo;
            GameObject sourceGo = ContentResolver.FindPrefab("TentaRoot");
            if (sourceGo == null) return null;
            GameObject clone = PrefabCloneService.Clone(sourceGo, "tentacle_minion", false, false);
            Humanoid humanoid = clone != null ? clone.GetComponent<Humanoid>() : null;
            if (humanoid != null)
            {
                humanoid.m_faction = Character.Faction.Players;
                humanoid.m_health = 50f;
            }
            return clone;
        }

        /// <summary>
        /// Needs both the source creature and the Skeleton_Friendly template; if either is missing,
        /// it returns null and clones nothing.
        /// </summary>
        internal static GameObject CreateCharredMinion()
        {
            GameObject orgGo = ContentResolver.FindPrefab("Charred_Twitcher_minion");
            if (orgGo != null) return orgGo;
            GameObject sourceGo = ContentResolver.FindPrefab("Charred_Twitcher");
            GameObject templateGo = ContentResolver.FindPrefab("Skeleton_Friendly");
            if (sourceGo == null || templateGo == null) return null;
            GameObject clone = PrefabCloneService.Clone(sourceGo, "Charred_Twitcher_minion", false, false);
            if (clone == null) return null;
            MonsterAI monsterAI = clone.GetComponent<MonsterAI>();
            if (monsterAI != null)
            {
                // Clearing the consume list leaves this minion with nothing it will eat.
                if (monsterAI.m_consumeItems != null) monsterAI.m_consumeItems.Clear();
                // The flee flags are written by reflection, so a field that does not exist on this
                // MonsterAI is skipped without an error.
                TrySetFieldQuiet(monsterAI, "m_fleeIfNotAlerted", false);
                TrySetFieldQuiet(monsterAI, "m_fleeIfHurtWhenTargetCantBeReached", false);
                TrySetFieldQuiet(monsterAI, "m_fleeIfLowHealth", false);
            }
            Humanoid humanoid = clone.GetComponent<Humanoid>();
            if (humanoid != null)
            {
                humanoid.m_health = 500f;
                humanoid.m_faction = Character.Faction.Players;
                TrySetFieldQuiet(humanoid, "m_level", 1);
            }
            Tameable templateTameable = templateGo.GetComponent<Tameable>();
            Tameable tameable = clone.GetComponent<Tameable>() ?? clone.AddComponent<Tameable>();
            // The template settings are copied first; the skill and factor set on the next two
            // lines then overwrite the copied values. Reversing this order would lose those
            // overrides.
            CopyTameableSettings(templateTameable, tameable, copyRandomName: true);
            tameable.m_levelUpOwnerSkill = Skills.SkillType.BloodMagic;
            tameable.m_levelUpFactor = 0.5f;
            CharacterDrop characterDrop = clone.GetComponent<CharacterDrop>();
            // Removing CharacterDrop keeps the minion from dropping loot.
            if (characterDrop != null) UnityEngine.Object.Destroy(characterDrop);
            return clone;
        }

        internal static GameObject CreateUlvMinion()
        {
            GameObject orgGo = ContentResolver.FindPrefab("Ulv_minion");
            if (orgGo != null) return orgGo;
            GameObject sourceGo = ContentResolver.FindPrefab("Ulv");
            GameObject templateGo = ContentResolver.FindPrefab("Skeleton_Friendly");
            if (sourceGo == null || templateGo == null) return null;
            GameObject clone = PrefabCloneService.Clone(sourceGo, "Ulv_minion", false, false);
            if (clone == null) return null;
            MonsterAI monsterAI = clone.GetComponent<MonsterAI>();
            // Every food name goes through AddConsumeFood, so names missing from the prefab set
            // are skipped rather than causing a failure.
            string[] consumes = { "BugMeat", "ChickenMeat", "CookedBugMeat", "CookedChickenMeat",
                "CookedDeerMeat", "CookedMeat", "DeerMeat", "CookedWolfMeat", "CookedHareMeat",
                "CookedLoxMeat", "HareMeat", "LoxMeat" };
            for (int i = 0; i < consumes.Length; i++) AddConsumeFood(monsterAI, consumes[i]);
            Humanoid humanoid = clone.GetComponent<Humanoid>();
            if (humanoid != null) humanoid.m_health = 300f;
            Tameable templateTameable = templateGo.GetComponent<Tameable>();
            Tameable tameable = clone.GetComponent<Tameable>() ?? clone.AddComponent<Tameable>();
            // The Ulv keeps its own random starting name, unlike the charred minion, and it keeps
            // the template's level-up skill.
            CopyTameableSettings(templateTameable, tameable, copyRandomName: false);
            CharacterDrop characterDrop = clone.GetComponent<CharacterDrop>();
            if (characterDrop != null) UnityEngine.Object.Destroy(characterDrop);
            return clone;
        }

        /// <summary>
        /// Looks up a public or non-public instance field by name on the runtime type. A missing
        /// field is ignored, and a failed write, such as a value of the wrong type, is logged at
        /// Debug level.
        /// </summary>
        private static void TrySetFieldQuiet(object instance, string fieldName, object value)
        {
            if (instance == null || string.IsNullOrEmpty(fieldName)) return;
            FieldInfo field = instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null) return;
            try { field.SetValue(instance, value); }
            catch (Exception ex) { ModLog.Debug("Minions", "Optional field write failed: " + instance.GetType().Name + "." + fieldName + " (" + ex.GetType().Name + ")"); }
        }

        /// <summary>
        /// Forces the minion to be commandable and to start tamed, then copies the feeding, effect,
        /// unsummon, taming and level-up values from the template. Nothing is copied when either
        /// component is null.
        /// </summary>
        private static void CopyTameableSettings(Tameable source, Tameable target, bool copyRandomName)
        {
            if (source == null || target == null) return;
            target.m_commandable = true;
            target.m_startsTamed = true;
            target.m_fedDuration = source.m_fedDuration;
            target.m_petEffect = source.m_petEffect;
            target.m_sootheEffect = source.m_sootheEffect;
            target.m_tamedEffect = source.m_tamedEffect;
            target.m_unsummonDistance = source.m_unsummonDistance;
            target.m_unSummonEffect = source.m_unSummonEffect;
            target.m_tamingTime = source.m_tamingTime;
            target.m_unsummonOnOwnerLogoutSeconds = source.m_unsummonOnOwnerLogoutSeconds;
            target.m_levelUpOwnerSkill = source.m_levelUpOwnerSkill;
            target.m_levelUpFactor = source.m_levelUpFactor;
            if (copyRandomName) target.m_randomStartingName = source.m_randomStartingName;
        }
    }
    /// <summary>
    /// Overwrites the given object's Humanoid damage modifiers. EquipmentPlayerSetupService passes
    /// it the Player prefab.
    /// </summary>
    internal static class PlayerResistanceService
    {
        internal static void Apply(GameObject player)
        {
            Humanoid humanoid = player != null
                ? player.GetComponent<Humanoid>()
                : null;
            if (humanoid == null)
            {
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Warning("Player resistance setup skipped: Humanoid component not available.");
                return;
            }
            // Sets six damage types to SlightlyWeak, replacing their previous values. The other
            // damage types are left unchanged.
            humanoid.m_damageModifiers.m_spirit = HitData.DamageModifier.SlightlyWeak;
            humanoid.m_damageModifiers.m_blunt = HitData.DamageModifier.SlightlyWeak;
            humanoid.m_damageModifiers.m_slash = HitData.DamageModifier.SlightlyWeak;
            humanoid.m_damageModifiers.m_pierce = HitData.DamageModifier.SlightlyWeak;
            humanoid.m_damageModifiers.m_fire = HitData.DamageModifier.SlightlyWeak;
            humanoid.m_damageModifiers.m_frost = HitData.DamageModifier.SlightlyWeak;
        }
    }
}
