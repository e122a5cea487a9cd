/*
 * Creates one stat status effect for each generated alchemy product and attaches it, with a
 * cooldown category and presentation, to that product's item prefab. BuildCodeDefinedStatuses runs
 * first: it keeps only products whose prefab is loaded, builds each status through
 * CreateCodeStatus and caches it in CodeStatuses. BindGeneratedItems then reads that cache to set
 * each item's consume effect and icon. It also gives the listed tonic items, which keep their own
 * consume effect, the elixir category and cooldown. Reset empties the cache, so the next build
 * makes new status instances.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Alchemy
{
    internal static class AlchemyProductEffectFactory
    {
        /// <summary>
        /// Shared cooldown in seconds for every category other than recovery and resistance.
        /// Lingering, oil, flask, draught and elixir products all use it.
        /// </summary>
        internal const float SharedPotionCooldownSeconds = 120f;
        /// <summary>
        /// Returned for non-lingering Core products. ApplyConsumablePolicy still sets their
        /// cooldown to 0 because they use RecoveryCooldownCategory.
        /// </summary>
        internal const float RecoveryCooldownSeconds = 240f;
        /// <summary>
        /// Returned as the cooldown for Resistance products. It is zeroed the same way, because
        /// those products use ResistanceCooldownCategory.
        /// </summary>
        internal const float ResistanceAfterEffectCooldownSeconds = 60f;
        internal const string RecoveryCooldownCategory = "norlazo_alchemy_recovery";
        internal const string LingeringCooldownCategory = "norlazo_alchemy_lingering";
        internal const string FlaskCooldownCategory = "flask";
        internal const string DraughtCooldownCategory = "norlazo_alchemy_draught";
        internal const string ResistanceCooldownCategory = "norlazo_alchemy_resistance";
        internal const string OilCooldownCategory = "norlazo_alchemy_oil";
        internal const string ElixirCooldownCategory = "norlazo_alchemy_elixir";
        /// <summary>
        /// Caches statuses by exact prefab id between builds and binds. BindGeneratedItems reads
        /// only this cache, so an item whose status was never built gets a null consume effect.
        /// </summary>
        private static readonly Dictionary<string, StatusEffect> CodeStatuses = new Dictionary<string, StatusEffect>(StringComparer.Ordinal);
        /// <summary>
        /// Existing item prefabs that keep their own consume effect. BindExactTonicFinals and
        /// TryGetExpectedConsumablePolicy give them the elixir category with a 120 s cooldown.
        /// </summary>
        private static readonly string[] ExactTonicFinalPrefabIds =
        {
            "MeadHasty",
            "MeadStrength",
            "MeadSwimmer",
            "MeadTamer",
            "MeadBugRepellent",
            "MeadBzerker",
            "TonicBladeWard_bal",
            "TonicSkyFall_bal",
            "TonicStoneSkin_bal",
            "TonicStealth_bal"
        };

        /// <summary>
        /// Adds the status of each available product to target. Repeated calls reuse the cached
        /// instance, and the Contains check stops the same object from being added twice.
        /// </summary>
        internal static void BuildCodeDefinedStatuses(List<StatusEffect> target)
        {
            if (target == null) return;
            AlchemyGeneratedItemDefinition[] definitions = AlchemyGeneratedPrefabCatalog.Definitions;
            // Authored start effects stay optional. A missing one never suppresses the
            // formula; it is counted and reported once in a compact diagnostic.
            int missingAuthoredStartEffects = 0;
            List<string> missingAuthoredExamples = new List<string>(8);
            for (int i = 0; i < definitions.Length; i++)
            {
                AlchemyGeneratedItemDefinition definition = definitions[i];
                // Skips null entries, non-products and entries without an id, since the id is both
                // the cache key and the prefab name.
                if (definition == null || !definition.IsProduct || string.IsNullOrEmpty(definition.PrefabId)) continue;
                // A product whose prefab is not among the loaded items gets no status, so
                // BindGeneratedItems later leaves its consume effect null.
                if (!IsGeneratedPrefabAvailable(definition.PrefabId)) continue;
                StatusEffect status;
                // A cached entry that is missing or null is rebuilt. A definition that
                // CreateCodeStatus rejects is skipped and never cached.
                if (!CodeStatuses.TryGetValue(definition.PrefabId, out status) || status == null)
                {
                    status = CreateCodeStatus(definition);
                    if (status == null) continue;
                    CodeStatuses[definition.PrefabId] = status;
                }
                // Only Core, Resistance and Oil products are counted. Flask and BossElixir
                // products have their own fallbacks and are not reported here.
                if ((definition.Formula.Group == AlchemyFormulaGroup.Core ||
                     definition.Formula.Group == AlchemyFormulaGroup.Resistance ||
                     definition.Formula.Group == AlchemyFormulaGroup.Oil) &&
                    (status.m_startEffects == null ||
                     status.m_startEffects.m_effectPrefabs == null ||
                     status.m_startEffects.m_effectPrefabs.Length == 0))
                {
                    missingAuthoredStartEffects++;
                    // At most eight ids are kept as examples, while the count still includes every
                    // miss.
                    if (missingAuthoredExamples.Count < 8) missingAuthoredExamples.Add(definition.PrefabId);
                }
                if (!target.Contains(status)) target.Add(status);
            }
            if (missingAuthoredStartEffects > 0)
                ModLog.DiagnosticInfo(
                    "Alchemy",
                    "Optional authored start FX unavailable for " +
                    missingAuthoredStartEffects + " generated consumable(s), e.g. " +
                    string.Join(", ", missingAuthoredExamples.ToArray()) +
                    ". Gameplay stays active; check the AssetBundle Other/Oil, Other/Resist and Other/Stat folders.");
        }

        /// <summary>
        /// Must run after BuildCodeDefinedStatuses, because it assigns the cached status, or null,
        /// to each product item's m_consumeStatusEffect.
        /// </summary>
        internal static void BindGeneratedItems(ObjectDB db)
        {
            if (db == null) return;
            AlchemyGeneratedItemDefinition[] definitions = AlchemyGeneratedPrefabCatalog.Definitions;
            for (int i = 0; i < definitions.Length; i++)
            {
                AlchemyGeneratedItemDefinition definition = definitions[i];
                if (definition == null || !definition.IsProduct) continue;
                GameObject item = db.GetItemPrefab(definition.PrefabId);
                ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                // Items missing from the database, or missing the shared item data, are passed
                // over without changes.
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                StatusEffect status = null;
                CodeStatuses.TryGetValue(definition.PrefabId, out status);
                // Assigned even when the lookup fails, so an uncached product ends up with a null
                // consume effect.
                drop.m_itemData.m_shared.m_consumeStatusEffect = status;
                // This runs after ApplyAuthoredFlaskPresentation, so an item icon overrides any
                // icon copied from an authored Flask status.
                if (status != null && drop.m_itemData.m_shared.m_icons != null &&
                    drop.m_itemData.m_shared.m_icons.Length > 0 && drop.m_itemData.m_shared.m_icons[0] != null)
                {
                    // The status shows the same icon as the item it comes from.
                    status.m_icon = drop.m_itemData.m_shared.m_icons[0];
                }
            }
            // Tonic items are handled afterwards, on the consume effects they already carry.
            BindExactTonicFinals(db);
        }

        internal static void Reset()
        {
            // Instances already assigned to items keep their values. Only the lookup is emptied.
            CodeStatuses.Clear();
        }

        /// <summary>
        /// Does a linear, case-sensitive match on prefab names across every registered item. Null
        /// and empty ids count as unavailable.
        /// </summary>
        private static bool IsGeneratedPrefabAvailable(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId)) return false;
            for (int i = 0; i < AssetRegistry.Items.Count; i++)
            {
                GameObject item = AssetRegistry.Items[i];
                if (item != null && string.Equals(item.name, prefabId, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks a configuration path by formula group first, then by id prefix. It then applies
        /// the cooldown policy and finally the start effects. The start effects come last so the
        /// Flask path can see effects that ConfigureFlask copied from an authored status.
        /// </summary>
        private static StatusEffect CreateCodeStatus(AlchemyGeneratedItemDefinition definition)
        {
            string id = definition.PrefabId;
            AlchemyFormulaDefinition formula = definition.Formula;
            if (formula == null || string.IsNullOrEmpty(id)) return null;
            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_Alchemy_" + id;
            se.m_name = definition.NameToken;
            se.m_tooltip = definition.DescriptionToken;
            // A placeholder duration that every configure branch below replaces.
            se.m_ttl = 1f;
            if (formula.Group == AlchemyFormulaGroup.Core) ConfigureCore(se, id, formula);
            else if (formula.Group == AlchemyFormulaGroup.Resistance) ConfigureResistance(se, formula);
            else if (formula.Group == AlchemyFormulaGroup.Oil) ConfigureOil(se, formula);
            else if (id.StartsWith("Flask", StringComparison.Ordinal)) ConfigureFlask(se, id);
            else if (id.StartsWith("BossElixir", StringComparison.Ordinal)) ConfigureBossDraught(se, id);
            else return null;
            string category;
            float cooldown;
            if (TryGetExpectedConsumablePolicy(id, out category, out cooldown))
            {
                // For non-lingering Core products this produces the same 240 s that
                // TryGetExpectedConsumablePolicy already returned.
                if (formula.Group == AlchemyFormulaGroup.Core && !IsLingeringFormula(formula))
                    cooldown = RecoveryCooldown(formula.Tier);
                ApplyConsumablePolicy(se, category, cooldown);
            }
            ConfigureAuthoredStartEffects(se, formula, id);
            return se;
        }

        /// <summary>
        /// Returns a copy so callers cannot change the shared list.
        /// </summary>
        internal static string[] GetExactTonicFinalPrefabIds()
        {
            return (string[])ExactTonicFinalPrefabIds.Clone();
        }

        /// <summary>
        /// Gives a product's cooldown category and seconds without building its status. Tonic ids
        /// are checked first. For example, a lingering Core product gives the lingering category
        /// and 120. A Resistance product gives the resistance category and 60. A Flask or
        /// BossElixir id outside the three named groups gives 120.
        /// </summary>
        internal static bool TryGetExpectedConsumablePolicy(string prefabId, out string category, out float cooldown)
        {
            // Empty string and 0 are the outputs whenever the method returns false.
            category = string.Empty; cooldown = 0f;
            if (string.IsNullOrEmpty(prefabId)) return false;
            for (int i = 0; i < ExactTonicFinalPrefabIds.Length; i++)
                if (string.Equals(ExactTonicFinalPrefabIds[i], prefabId, StringComparison.Ordinal))
                {
                    category = ElixirCooldownCategory;
                    cooldown = SharedPotionCooldownSeconds;
                    return true;
                }
            AlchemyGeneratedItemDefinition definition;
            // Ids that are unknown, not products or without a formula get no policy.
            if (!AlchemyGeneratedPrefabCatalog.TryGet(prefabId, out definition) || definition == null || !definition.IsProduct || definition.Formula == null) return false;
            AlchemyFormulaDefinition f = definition.Formula;
            if (f.Group == AlchemyFormulaGroup.Core) category = IsLingeringFormula(f) ? LingeringCooldownCategory : RecoveryCooldownCategory;
            else if (f.Group == AlchemyFormulaGroup.Resistance) category = ResistanceCooldownCategory;
            else if (f.Group == AlchemyFormulaGroup.Oil) category = OilCooldownCategory;
            else if (prefabId.StartsWith("Flask", StringComparison.Ordinal)) category = FlaskCooldownCategory;
            else if (prefabId.StartsWith("BossElixir", StringComparison.Ordinal)) category = DraughtCooldownCategory;
            else return false;
            // Recovery products get 240, Resistance products get 60, and every other case,
            // including lingering Core, gets 120.
            cooldown = f.Group == AlchemyFormulaGroup.Core && !IsLingeringFormula(f)
                ? RecoveryCooldown(f.Tier)
                : f.Group == AlchemyFormulaGroup.Resistance ? ResistanceAfterEffectCooldownSeconds
                : SharedPotionCooldownSeconds;
            return true;
        }

        private static float RecoveryCooldown(AlchemyTier tier)
        {
            // HP/Stam/Eitr recovery has exactly one shared generated lockout. Tier data
            // still drives the recovery amount and duration, but never the cooldown.
            return RecoveryCooldownSeconds;
        }

        /// <summary>
        /// Matches "lingering" anywhere in the formula id, ignoring case. A null formula or an
        /// empty id counts as not lingering.
        /// </summary>
        private static bool IsLingeringFormula(AlchemyFormulaDefinition formula)
        {
            return formula != null && !string.IsNullOrEmpty(formula.Id) &&
                   formula.Id.IndexOf("lingering", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Changes the tonics' existing consume effects in place, rather than cached ones. Tonics
        /// that are missing or have no effect are skipped.
        /// </summary>
        private static void BindExactTonicFinals(ObjectDB db)
        {
            for (int i = 0; i < ExactTonicFinalPrefabIds.Length; i++)
            {
                string id = ExactTonicFinalPrefabIds[i];
                GameObject item = db.GetItemPrefab(id);
                ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                StatusEffect status = drop.m_itemData.m_shared.m_consumeStatusEffect;
                if (status == null) continue;
                ApplyConsumablePolicy(status, ElixirCooldownCategory, SharedPotionCooldownSeconds);
                Sprite[] icons = drop.m_itemData.m_shared.m_icons;
                if (icons != null && icons.Length > 0 && icons[0] != null) status.m_icon = icons[0];
            }
        }

        /// <summary>
        /// Always sets the category. The cooldown value is clamped at 0 or above, so a negative
        /// input becomes 0.
        /// </summary>
        private static void ApplyConsumablePolicy(StatusEffect effect, string category, float cooldown)
        {
            if (effect == null || string.IsNullOrEmpty(category)) return;
            effect.m_category = category;
            // Recovery and resistance categories carry no per-product cooldown.
            bool nativeOrGated = string.Equals(category, RecoveryCooldownCategory, StringComparison.Ordinal) ||
                                 string.Equals(category, ResistanceCooldownCategory, StringComparison.Ordinal);
            // For example, recovery with 240 gives a cooldown of 0 and no cooldown icon. An oil
            // product with 120 keeps 120 and shows the icon.
            effect.m_cooldown = nativeOrGated ? 0f : Mathf.Max(0f, cooldown);
            // The icon is shown only when a real positive cooldown remains.
            effect.m_cooldownIcon = !nativeOrGated && effect.m_cooldown > 0f;
        }

        /// <summary>
        /// Lingering formulas set regeneration multipliers. All other Core formulas spread a fixed
        /// amount over a few seconds.
        /// </summary>
        private static void ConfigureCore(SE_Stats se, string productId, AlchemyFormulaDefinition formula)
        {
            bool lingering = IsLingeringFormula(formula);
            // A secondary essence makes the product a hybrid. A hybrid gets weaker per-essence
            // values in both branches.
            bool hybrid = formula.SecondaryEssence != EssenceType.None;
            if (lingering)
            {
                // A lingering potion raises regeneration for five to ten minutes
                // instead of restoring a fixed amount.
                se.m_ttl = formula.Tier == AlchemyTier.Minor ? 300f : formula.Tier == AlchemyTier.Medium ? 450f : 600f;
                // For example, a non-hybrid Medium Vitality potion sets the health regeneration
                // multiplier to 1.2 for 450 s.
                float bonus = formula.Tier == AlchemyTier.Minor ? 0.1f : formula.Tier == AlchemyTier.Medium ? 0.2f : 0.33f;
                // Hybrid Major gives each essence 0.2, and any other hybrid tier gives 0.1. The
                // duration still follows the formula tier.
                if (hybrid) bonus = formula.Tier == AlchemyTier.Major ? 0.2f : 0.1f;
                SetLingeringRegeneration(se, formula.PrimaryEssence, bonus);
                if (hybrid) SetLingeringRegeneration(se, formula.SecondaryEssence, bonus);
                // The item is lingering; never double as delayed recovery at reduced strength.
                return;
            }
            // Hybrids drop one tier: Major becomes Medium, while Medium and Minor become Minor.
            AlchemyTier tier = hybrid ? (formula.Tier == AlchemyTier.Major ? AlchemyTier.Medium : AlchemyTier.Minor) : formula.Tier;
            // Minor recovers over 4 s and every other tier over 6 s. The lifetime is one second
            // longer than the recovery time.
            float duration = tier == AlchemyTier.Minor ? 4f : 6f;
            se.m_ttl = duration + 1f;
            // For example, a hybrid Major Vitality and Endurance potion becomes Medium. It
            // restores 60 health and 120 stamina over 6 s, with a 7 s lifetime.
            SetRecoveryOverTime(se, formula.PrimaryEssence, TierRecovery(tier, formula.PrimaryEssence), duration);
            if (hybrid) SetRecoveryOverTime(se, formula.SecondaryEssence, TierRecovery(tier, formula.SecondaryEssence), duration);
        }

        private static float TierRecovery(AlchemyTier tier, EssenceType essence)
        {
            // Gives 40 for Minor, 60 for Medium and 90 for Major. Stamina and eitr get double
            // these amounts, so Minor stamina is 80.
            float total = tier == AlchemyTier.Minor ? 40f : tier == AlchemyTier.Medium ? ResistanceAfterEffectCooldownSeconds : 90f;
            return essence == EssenceType.Vitality ? total : total * 2f;
        }

        /// <summary>
        /// Adds to the amount rather than replacing it, so a primary and secondary with the same
        /// essence stack. Other essence values add nothing.
        /// </summary>
        private static void SetRecoveryOverTime(SE_Stats se, EssenceType essence, float total, float duration)
        {
            if (essence == EssenceType.Vitality)
            {
                se.m_healthOverTime += total;
                se.m_healthOverTimeDuration = duration;
                // Only health gets a tick interval here. Stamina and eitr keep whatever interval
                // the status already had.
                se.m_healthOverTimeInterval = 1f;
            }
            else if (essence == EssenceType.Endurance)
            {
                se.m_staminaOverTime += total;
                se.m_staminaOverTimeDuration = duration;
            }
            else if (essence == EssenceType.Arcane)
            {
                se.m_eitrOverTime += total;
                se.m_eitrOverTimeDuration = duration;
            }
        }

        /// <summary>
        /// Assigns rather than adds, so a second call for the same essence keeps the same value.
        /// Unknown essences change nothing.
        /// </summary>
        private static void SetLingeringRegeneration(SE_Stats se, EssenceType essence, float bonus)
        {
            if (essence == EssenceType.Vitality) se.m_healthRegenMultiplier = 1f + bonus;
            else if (essence == EssenceType.Endurance) se.m_staminaRegenMultiplier = 1f + bonus;
            else if (essence == EssenceType.Arcane) se.m_eitrRegenMultiplier = 1f + bonus;
        }

        private static void ConfigureResistance(SE_Stats se, AlchemyFormulaDefinition formula)
        {
            // Lasts 300, 450 or 600 s by tier. Minor gives SlightlyResistant, Medium gives
            // Resistant, and anything else gives VeryResistant.
            se.m_ttl = formula.Tier == AlchemyTier.Minor ? 300f : formula.Tier == AlchemyTier.Medium ? 450f : 600f;
            HitData.DamageModifier modifier = formula.Tier == AlchemyTier.Minor ? HitData.DamageModifier.SlightlyResistant :
                                              formula.Tier == AlchemyTier.Medium ? HitData.DamageModifier.Resistant :
                                              HitData.DamageModifier.VeryResistant;
            AddResistance(se, formula.PrimaryAffinity, modifier);
            // The secondary affinity gets the same modifier as the primary. An affinity with no
            // damage-type mapping is dropped in AddResistance.
            if (formula.SecondaryAffinity != AffinityType.None) AddResistance(se, formula.SecondaryAffinity, modifier);
        }

        /// <summary>
        /// Oil statuses carry only a 300 s duration. Their other values come from the cooldown
        /// policy and start effects.
        /// </summary>
        private static void ConfigureOil(SE_Stats se, AlchemyFormulaDefinition formula)
        {
            se.m_ttl = 300f;
        }

        /// <summary>
        /// Builds the start-effect list from AssetRegistry.Other by name, following the same group
        /// and prefix order as CreateCodeStatus. Without loaded Other prefabs, the status keeps
        /// whatever start effects it already has.
        /// </summary>
        private static void ConfigureAuthoredStartEffects(SE_Stats se, AlchemyFormulaDefinition formula, string id)
        {
            if (se == null || formula == null) return;
            List<GameObject> prefabs = AssetRegistry.Other;
            if (prefabs == null || prefabs.Count == 0) return;
            // Start effects are resolved by name from the loaded "Other" prefabs.
            List<EffectList.EffectData> effects = new List<EffectList.EffectData>(4);
            if (formula.Group == AlchemyFormulaGroup.Core)
            {
                // The sound choice uses the product id here, while IsLingeringFormula checks the
                // formula id.
                bool lingering = id.IndexOf("Lingering", StringComparison.OrdinalIgnoreCase) >= 0;
                int tier = formula.Tier == AlchemyTier.Minor ? 0 : formula.Tier == AlchemyTier.Medium ? 1 : 2;
                AddFx(effects, prefabs, lingering ? "sfx_Potion_lingering_stat_bal" :
                    tier == 0 ? "sfx_Potion_minor_stat_bal" : tier == 1 ? "sfx_Potion_medium_stat_bal" : "sfx_Potion_major_stat_bal");
                // Adds the essence visual after the tier or lingering sound. A hybrid also gets a
                // second essence visual.
                AddEssenceFx(effects, prefabs, formula.PrimaryEssence, tier);
                if (formula.SecondaryEssence != EssenceType.None) AddEssenceFx(effects, prefabs, formula.SecondaryEssence, tier);
            }
            else if (formula.Group == AlchemyFormulaGroup.Resistance)
            {
                AddAffinityFx(effects, prefabs, formula.PrimaryAffinity, "resist", formula.Tier);
                if (formula.SecondaryAffinity != AffinityType.None) AddAffinityFx(effects, prefabs, formula.SecondaryAffinity, "resist", formula.Tier);
            }
            else if (formula.Group == AlchemyFormulaGroup.Oil)
            {
                AddAffinityFx(effects, prefabs, formula.PrimaryAffinity, "oil", formula.Tier);
                if (formula.SecondaryAffinity != AffinityType.None) AddAffinityFx(effects, prefabs, formula.SecondaryAffinity, "oil", formula.Tier);
            }
            else if (id.StartsWith("Flask", StringComparison.Ordinal))
            {
                // Keep start effects copied from an authored Flask status; otherwise
                // fall back to the shared Flask sound.
                if (se.m_startEffects != null && se.m_startEffects.m_effectPrefabs != null &&
                    se.m_startEffects.m_effectPrefabs.Length > 0) return;
                AddFx(effects, prefabs, "sfx_Potion_flask_bal");
            }
            else if (id.StartsWith("BossElixir", StringComparison.Ordinal))
            {
                AddUniqueBossFlaskFx(effects, prefabs, id);
            }
            // Existing start effects are replaced only when at least one effect was found.
            if (effects.Count > 0)
            {
                se.m_startEffects = new EffectList();
                se.m_startEffects.m_effectPrefabs = effects.ToArray();
            }
        }

        // Finds the sound and visual effect whose names contain the product key.
        // A family that matches more than once is skipped.
        private static void AddUniqueBossFlaskFx(List<EffectList.EffectData> target,
                                                 List<GameObject> source, string productId)
        {
            // Strips the type prefix to get the boss key. For example, "BossElixirEikthyr_bal"
            // becomes "eikthyr" after removing "_bal" and lowercasing.
            string key = productId.StartsWith("Flask", StringComparison.Ordinal) ? productId.Substring("Flask".Length) : productId.Substring("BossElixir".Length);
            key = key.Replace("_bal", string.Empty).ToLowerInvariant();
            GameObject sfx = null;
            GameObject vfx = null;
            bool duplicateSfx = false;
            bool duplicateVfx = false;
            for (int i = 0; i < source.Count; i++)
            {
                GameObject item = source[i];
                if (item == null) continue;
                string n = item.name.ToLowerInvariant();
                // Matching is by substring on lowercased names. Any Other prefab whose name
                // contains the key and starts with a known family prefix is counted.
                if (n.IndexOf(key, StringComparison.Ordinal) < 0) continue;
                if (n.StartsWith("sfx_", StringComparison.Ordinal))
                {
                    if (sfx != null) duplicateSfx = true;
                    sfx = item;
                }
                else if (n.StartsWith("vfx_", StringComparison.Ordinal) ||
                         n.StartsWith("fx_", StringComparison.Ordinal))
                {
                    // A second match in the same family marks that family as ambiguous, and that
                    // family is then added to nothing.
                    if (vfx != null) duplicateVfx = true;
                    vfx = item;
                }
            }
            // Do not cross-pair an Eikthyr sound with a Yagluth VFX or similar.
            if (!duplicateSfx && sfx != null) AddFx(target, source, sfx.name);
            // AddFx looks up the name again and takes the first prefab with that name, ignoring
            // case.
            if (!duplicateVfx && vfx != null) AddFx(target, source, vfx.name);
        }

        private static void AddEssenceFx(List<EffectList.EffectData> target, List<GameObject> source, EssenceType essence, int tier)
        {
            // Essence types without a suffix add no visual.
            string suffix = essence == EssenceType.Vitality ? "health" : essence == EssenceType.Endurance ? "stamina" : essence == EssenceType.Arcane ? "eitr" : null;
            if (suffix == null) return;
            // Tier 0 has no suffix, tier 1 uses "_medium" and tier 2 uses "_strong". For example,
            // Major Arcane gives "vfx_Potion_eitr_strong_bal".
            string tierSuffix = tier == 0 ? "" : tier == 1 ? "_medium" : "_strong";
            AddFx(target, source, "vfx_Potion_" + suffix + tierSuffix + "_bal");
        }

        private static void AddAffinityFx(List<EffectList.EffectData> target, List<GameObject> source,
                                          AffinityType affinity, string family, AlchemyTier tier)
        {
            if (affinity == AffinityType.None) return;
            // The prefab name uses the lowercased enum name. For example, Fire resistance at
            // Medium tier gives "fx_Potion_fireresist_bal".
            string kind = affinity.ToString().ToLowerInvariant();
            string canonical = "fx_Potion_" + kind + family;
            // Lightning also tries a second spelling, "lighting", in the prefab name.
            string alternate = affinity == AffinityType.Lightning ? ("fx_Potion_lighting" + family) : null;

            // Minor gets only the weak variant.
            if (tier == AlchemyTier.Minor)
            {
                AddAffinityVariant(target, source, family, kind, canonical + "_weak_bal",
                                   alternate != null ? alternate + "_weak_bal" : null, weak: true);
                return;
            }

            AddAffinityVariant(target, source, family, kind, canonical + "_bal",
                               alternate != null ? alternate + "_bal" : null, weak: false);
            // Major adds the weak variant on top of the regular one. Medium gets only the regular
            // one.
            if (tier == AlchemyTier.Major)
                AddAffinityVariant(target, source, family, kind, canonical + "_weak_bal",
                                   alternate != null ? alternate + "_weak_bal" : null, weak: true);
        }

        /// <summary>
        /// Tries the canonical name, then the alternate name. Only for oil does it then fall back
        /// to a scan.
        /// </summary>
        private static void AddAffinityVariant(List<EffectList.EffectData> target, List<GameObject> source,
                                               string family, string kind, string canonical,
                                               string alternate, bool weak)
        {
            if (AddFx(target, source, canonical)) return;
            if (!string.IsNullOrEmpty(alternate) && AddFx(target, source, alternate)) return;
            if (!string.Equals(family, "oil", StringComparison.Ordinal)) return;

            // Oil effects may be named inconsistently; accept a single unambiguous
            // match by affinity and weak variant.
            GameObject fallback = null;
            for (int i = 0; i < source.Count; i++)
            {
                GameObject item = source[i];
                if (item == null) continue;
                string n = item.name.ToLowerInvariant();
                // The fallback considers only fx_potion_ or vfx_potion_ names that contain "oil"
                // and the affinity kind.
                if (!n.StartsWith("fx_potion_", StringComparison.Ordinal) &&
                    !n.StartsWith("vfx_potion_", StringComparison.Ordinal)) continue;
                if (n.IndexOf("oil", StringComparison.Ordinal) < 0) continue;
                if (n.IndexOf(kind, StringComparison.Ordinal) < 0 &&
                    !(kind == "lightning" && n.IndexOf("lighting", StringComparison.Ordinal) >= 0)) continue;
                bool isWeak = n.IndexOf("weak", StringComparison.Ordinal) >= 0;
                // The weak flag must match, so a regular lookup never picks a "weak" prefab.
                if (isWeak != weak) continue;
                // A second candidate ends the search with nothing added.
                if (fallback != null) return;
                fallback = item;
            }
            if (fallback != null) AddFx(target, source, fallback.name);
        }

        /// <summary>
        /// Returns true when the name exists in source, including when that prefab is already in
        /// target. Callers treat both cases as found.
        /// </summary>
        private static bool AddFx(List<EffectList.EffectData> target, List<GameObject> source, string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            for (int i = 0; i < source.Count; i++)
            {
                GameObject item = source[i];
                if (item == null || !string.Equals(item.name, name, StringComparison.OrdinalIgnoreCase)) continue;
                // Adding the same prefab twice is prevented, for example when a primary and
                // secondary essence match.
                for (int index = 0; index < target.Count; index++) if (target[index].m_prefab == item) return true;
                target.Add(new EffectList.EffectData { m_prefab = item, m_attach = true, m_enabled = true, m_variant = -1, m_scale = true });
                return true;
            }
            return false;
        }

        private static void ConfigureFlask(SE_Stats se, string id)
        {
            // Every Flask lasts 1800 s and gives a 0.02 speed bonus. The skill values below apply
            // only to the five named ids.
            se.m_ttl = 1800f;
            se.m_speedModifier = 0.02f;
            se.m_raiseSkillModifier = 0.1f;
            // Both listed skills get +10 levels, and the first skill also gets a 0.1 raise
            // modifier.
            se.m_skillLevelModifier = 10f;
            se.m_skillLevelModifier2 = 10f;
            string authoredName;
            if (id == "FlaskAgility_bal")
            {
                se.m_skillLevel = Skills.SkillType.Knives;
                se.m_skillLevel2 = Skills.SkillType.Swords;
                se.m_raiseSkill = Skills.SkillType.Knives;
                se.m_percentigeDamageModifiers.m_slash += 0.01f; se.m_percentigeDamageModifiers.m_pierce += 0.01f;
                authoredName = "SE_Flask_agility_bal";
            }
            else if (id == "FlaskStrength_bal")
            {
                se.m_skillLevel = Skills.SkillType.Clubs;
                se.m_skillLevel2 = Skills.SkillType.Axes;
                se.m_raiseSkill = Skills.SkillType.Clubs;
                se.m_percentigeDamageModifiers.m_blunt += 0.01f; se.m_percentigeDamageModifiers.m_slash += 0.01f;
                authoredName = "SE_Flask_strength_bal";
            }
            else if (id == "FlaskVigor_bal")
            {
                se.m_skillLevel = Skills.SkillType.Spears;
                se.m_skillLevel2 = Skills.SkillType.Polearms;
                se.m_raiseSkill = Skills.SkillType.Spears;
                se.m_percentigeDamageModifiers.m_pierce += 0.01f; se.m_percentigeDamageModifiers.m_blunt += 0.01f;
                authoredName = "SE_Flask_vigor_bal";
            }
            else if (id == "FlaskWisdom_bal")
            {
                se.m_skillLevel = Skills.SkillType.Bows;
                se.m_skillLevel2 = Skills.SkillType.Crossbows;
                se.m_raiseSkill = Skills.SkillType.Bows;
                se.m_percentigeDamageModifiers.m_pierce += 0.01f; se.m_percentigeDamageModifiers.m_spirit += 0.01f; se.m_percentigeDamageModifiers.m_poison += 0.01f;
                authoredName = "SE_Flask_wisdom_bal";
            }
            else if (id == "FlaskIntelect_bal")
            {
                se.m_skillLevel = Skills.SkillType.ElementalMagic;
                se.m_skillLevel2 = Skills.SkillType.BloodMagic;
                se.m_raiseSkill = Skills.SkillType.ElementalMagic;
                se.m_percentigeDamageModifiers.m_fire += 0.01f; se.m_percentigeDamageModifiers.m_frost += 0.01f; se.m_percentigeDamageModifiers.m_lightning += 0.01f;
                authoredName = "SE_Flask_intelect_bal";
            }
            else
            {
                // Other Flask variants keep only the shared speed bonus.
                se.m_skillLevelModifier = 0f; se.m_skillLevelModifier2 = 0f; se.m_raiseSkillModifier = 0f;
                // Returns before the authored presentation, so these Flasks keep the default icon
                // and the shared Flask sound.
                return;
            }
            // Runs before ConfigureAuthoredStartEffects, whose Flask branch keeps start effects
            // found here.
            ApplyAuthoredFlaskPresentation(se, authoredName);
        }

        private static void ApplyAuthoredFlaskPresentation(SE_Stats target, string authoredId)
        {
            StatusEffect authored = null;
            // Looks for an exact, case-sensitive match on the status name among the loaded status
            // effects, and takes the first one.
            for (int i = 0; i < AssetRegistry.LoadedStatusEffects.Count; i++)
            {
                StatusEffect candidate = AssetRegistry.LoadedStatusEffects[i];
                if (candidate != null && string.Equals(candidate.name, authoredId, StringComparison.Ordinal))
                {
                    authored = candidate;
                    break;
                }
            }
            if (authored == null)
            {
                ModLog.DiagnosticWarning("Alchemy", "Authored Flask status unavailable: " + authoredId +
                    ". The generated gameplay status remains valid and shared Flask SFX is used when available.");
                return;
            }
            // BindGeneratedItems replaces this icon when the Flask item has an icon of its own.
            target.m_icon = authored.m_icon;
            target.m_startEffects = authored.m_startEffects;
            target.m_stopEffects = authored.m_stopEffects;
        }

        private static void ConfigureBossDraught(SE_Stats se, string id)
        {
            // All draughts last 300 s. The first boss name found in the id decides the bonus, so
            // the order of these checks matters. An id with no listed name keeps only the
            // duration.
            se.m_ttl = 300f;
            if (id.IndexOf("Eikthyr", StringComparison.Ordinal) >= 0) { se.m_staminaRegenMultiplier = 1.25f; se.m_speedModifier = 0.05f; }
            else if (id.IndexOf("Elder", StringComparison.Ordinal) >= 0) { se.m_skillLevel = Skills.SkillType.Bows; se.m_skillLevelModifier = 15f; se.m_staminaRegenMultiplier = 1.1f; }
            else if (id.IndexOf("Bonemass", StringComparison.Ordinal) >= 0) { AddMod(se, HitData.DamageType.Blunt, HitData.DamageModifier.Resistant); AddMod(se, HitData.DamageType.Slash, HitData.DamageModifier.Resistant); AddMod(se, HitData.DamageType.Pierce, HitData.DamageModifier.Resistant); }
            else if (id.IndexOf("Moder", StringComparison.Ordinal) >= 0) { AddMod(se, HitData.DamageType.Frost, HitData.DamageModifier.Resistant); se.m_staminaRegenMultiplier = 1.15f; }
            else if (id.IndexOf("Yagluth", StringComparison.Ordinal) >= 0) { AddMod(se, HitData.DamageType.Fire, HitData.DamageModifier.Resistant); AddMod(se, HitData.DamageType.Lightning, HitData.DamageModifier.SlightlyResistant); }
            else if (id.IndexOf("Queen", StringComparison.Ordinal) >= 0) { se.m_eitrRegenMultiplier = 1.25f; se.m_skillLevel = Skills.SkillType.ElementalMagic; se.m_skillLevelModifier = 10f; }
            else if (id.IndexOf("Fader", StringComparison.Ordinal) >= 0) { se.m_percentigeDamageModifiers.m_fire += 0.15f; AddMod(se, HitData.DamageType.Fire, HitData.DamageModifier.SlightlyResistant); }
        }

        /// <summary>
        /// Affinities that TryDamageType cannot map add no modifier.
        /// </summary>
        private static void AddResistance(SE_Stats se, AffinityType affinity, HitData.DamageModifier modifier)
        {
            HitData.DamageType type;
            if (!TryDamageType(affinity, out type)) return;
            AddMod(se, type, modifier);
        }

        private static void AddOutgoing(SE_Stats se, AffinityType affinity, float value)
        {
            if (affinity == AffinityType.Fire) se.m_percentigeDamageModifiers.m_fire += value;
            else if (affinity == AffinityType.Frost) se.m_percentigeDamageModifiers.m_frost += value;
            else if (affinity == AffinityType.Poison) se.m_percentigeDamageModifiers.m_poison += value;
            else if (affinity == AffinityType.Lightning) se.m_percentigeDamageModifiers.m_lightning += value;
            else if (affinity == AffinityType.Spirit) se.m_percentigeDamageModifiers.m_spirit += value;
        }

        /// <summary>
        /// Maps only Fire, Frost, Poison, Lightning and Spirit. For any other affinity it returns
        /// false and leaves type as Blunt.
        /// </summary>
        private static bool TryDamageType(AffinityType affinity, out HitData.DamageType type)
        {
            type = HitData.DamageType.Blunt;
            if (affinity == AffinityType.Fire) type = HitData.DamageType.Fire;
            else if (affinity == AffinityType.Frost) type = HitData.DamageType.Frost;
            else if (affinity == AffinityType.Poison) type = HitData.DamageType.Poison;
            else if (affinity == AffinityType.Lightning) type = HitData.DamageType.Lightning;
            else if (affinity == AffinityType.Spirit) type = HitData.DamageType.Spirit;
            else return false;
            return true;
        }

        private static void AddMod(SE_Stats se, HitData.DamageType type, HitData.DamageModifier modifier)
        {
            // Creates the list on first use. Entries are appended, so repeated types are kept
            // rather than merged.
            if (se.m_mods == null) se.m_mods = new List<HitData.DamageModPair>();
            se.m_mods.Add(new HitData.DamageModPair { m_type = type, m_modifier = modifier });
        }
    }
}
