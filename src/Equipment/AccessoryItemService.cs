/*
 * Converts the Wishbone and Wisplight items into Trinket-slot items when their settings are on,
 * and puts them back when the settings are off. It does this by editing their shared item data,
 * the Wisplight upgrade recipe and a live force field range. ApplyObjectDb records each SharedData
 * and recipe the first time it touches them, keyed by object reference, and then rewrites them.
 * When a setting is off, the recorded values are written back and the type is forced to Utility.
 * The Reconcile methods repeat this for scene prefabs and for inventory items that hold their own
 * shared data. Every internal method except ResetSnapshots has no effect while the Equipment
 * feature gate is off, either directly or through its callees.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class AccessoryItemService
    {
        /// <summary>
        /// Prefab ids are compared with ordinal, case-sensitive equality against Unity object
        /// names, so they must match the prefab names exactly.
        /// </summary>
        internal const string WishbonePrefabId = "Wishbone";
        internal const string WisplightPrefabId = "Demister";
        internal const string EmeraldCorePrefabId = "TrinketEmeraldCore_bal";
        /// <summary>
        /// Range grows linearly with quality from the base value, capped at quality 4: quality 1
        /// gives 15 and quality 4 gives 15 + 5 * 3 = 30.
        /// </summary>
        internal const int WisplightMaxQuality = 4;
        internal const float WisplightBaseRange = 15f;
        internal const float WisplightRangePerQuality = 5f;
        internal const float WisplightEitrRegenBonus = 0.1f;
        /// <summary>
        /// Per-level upgrade costs written into the Wisplight recipe. Eitr is added with a base
        /// amount of 0, so it is charged only per level.
        /// </summary>
        private const int WisplightWispsPerLevel = 2;
        private const int WisplightSilverPerLevel = 5;
        private const int WisplightEitrPerLevel = 1;

        /// <summary>
        /// ObjectDB that the current baselines came from; when ApplyObjectDb sees a different
        /// instance, every baseline is dropped because its keys belong to the old database.
        /// </summary>
        private static ObjectDB _snapshotDb;
        /// <summary>
        /// Keyed by SharedData reference, so two items that share one SharedData object share one
        /// baseline.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, SharedBaseline> SharedBaselines = new Dictionary<ItemDrop.ItemData.SharedData, SharedBaseline>();
        private static readonly Dictionary<Recipe, RecipeBaseline> RecipeBaselines = new Dictionary<Recipe, RecipeBaseline>();
        /// <summary>
        /// Last force field adjusted and its range before the first edit, used to restore the range
        /// when Wisplight is turned off.
        /// </summary>
        private static Demister _localDemister;
        private static float _localDemisterOriginalRange;

        /// <summary>
        /// Values of a SharedData taken before any edit. Restore writes them back.
        /// </summary>
        private sealed class SharedBaseline
        {
            internal ItemDrop.ItemData.ItemType Type;
            internal string Description;
            internal int MaxQuality;
            internal float EitrRegen;
            internal List<HitData.DamageModPair> Modifiers;
        }

        /// <summary>
        /// Copied by value because the Requirement objects themselves are edited in place, so their
        /// own fields can't serve as the baseline.
        /// </summary>
        private struct RequirementState
        {
            internal int Amount;
            internal int PerLevel;
            internal bool Recover;
        }

        /// <summary>
        /// Keeps the recipe's original requirement array reference, which EnsureRequirement never
        /// writes into because it builds a new array, plus each requirement's original amounts.
        /// </summary>
        private sealed class RecipeBaseline
        {
            internal Piece.Requirement[] Requirements;
            internal Dictionary<Piece.Requirement, RequirementState> Amounts;
        }

        /// <summary>
        /// Records the values only on the first call for a given SharedData. Later calls return the
        /// stored baseline unchanged, so it must run before the first edit to capture the unedited
        /// values.
        /// </summary>
        private static SharedBaseline Capture(ItemDrop.ItemData.SharedData shared)
        {
            if (!SharedBaselines.TryGetValue(shared, out SharedBaseline baseline))
            {
                baseline = new SharedBaseline
                {
                    Type = shared.m_itemType,
                    Description = shared.m_description,
                    MaxQuality = shared.m_maxQuality,
                    EitrRegen = shared.m_eitrRegenModifier,
                    Modifiers = shared.m_damageModifiers != null ? new List<HitData.DamageModPair>(shared.m_damageModifiers) : null
                };
                SharedBaselines.Add(shared, baseline);
            }
            return baseline;
        }

        /// <summary>
        /// Does nothing for SharedData never passed to Capture, such as anything touched only
        /// before the last ResetSnapshots.
        /// </summary>
        private static void Restore(ItemDrop.ItemData.SharedData shared)
        {
            if (!SharedBaselines.TryGetValue(shared, out SharedBaseline baseline))
                return;
            shared.m_itemType = baseline.Type;
            shared.m_description = baseline.Description;
            shared.m_maxQuality = baseline.MaxQuality;
            shared.m_eitrRegenModifier = baseline.EitrRegen;
            // Copies again so the baseline list stays separate from the live one and can be
            // restored repeatedly.
            shared.m_damageModifiers = baseline.Modifiers != null ? new List<HitData.DamageModPair>(baseline.Modifiers) : null;
        }

        /// <summary>
        /// After this call, edits already applied can no longer be reverted by Restore or the
        /// recipe restore path, because their baselines are gone.
        /// </summary>
        internal static void ResetSnapshots()
        {
            _snapshotDb = null;
            SharedBaselines.Clear();
            RecipeBaselines.Clear();
            _localDemister = null;
            _localDemisterOriginalRange = 0f;
        }

        /// <summary>
        /// Re-runs every stage in order: database item and recipe edits, a final item-type pass,
        /// scene prefabs, items already in the local inventory, then the cached force field range.
        /// Each stage is skipped when its singleton is absent.
        /// </summary>
        internal static void ApplyConfigurationChange()
        {
            if (ObjectDB.instance != null)
            {
                ApplyObjectDb(ObjectDB.instance);
                ReconcileFinalItemTypes(ObjectDB.instance);
            }
            if (ZNetScene.instance != null) ReconcileSceneItemTypes(ZNetScene.instance);
            if (Player.m_localPlayer != null) ReconcileLocalPlayerInventory(Player.m_localPlayer);
            if (_localDemister != null) ApplyWisplightRange(_localDemister);
        }

        /// <summary>
        /// Main entry point for edits to the item database. The recipe step runs even when the
        /// Wisplight prefab is missing.
        /// </summary>
        internal static void ApplyObjectDb(ObjectDB db)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || db == null || db.m_items == null)
                return;
            // A new database instance invalidates all reference-keyed baselines, so they are
            // cleared before new ones are taken.
            if (_snapshotDb != db)
            {
                ResetSnapshots();
                _snapshotDb = db;
            }

            var wishbone = FindItemDrop(db, WishbonePrefabId);
            var wisplight = FindItemDrop(db, WisplightPrefabId);
            var emeraldCore = FindItemDrop(db, EmeraldCorePrefabId);
            if (wishbone != null) ConfigureWishbone(wishbone); else ModLog.WarningOnce("accessory-wishbone-missing", "Wishbone prefab not found; Trinket conversion skipped.");
            if (wisplight != null) ConfigureWisplight(wisplight); else ModLog.WarningOnce("accessory-demister-missing", "Demister/Wisplight prefab not found; Trinket progression skipped.");
            // The Emerald Core is optional, so a missing prefab is logged at debug level rather
            // than as a warning.
            if (emeraldCore != null) ConfigureNativeTrinket(emeraldCore); else ModLog.DebugOnce("accessory-emerald-core-missing", "Equipment", "Optional TrinketEmeraldCore_bal prefab is not present; native Trinket-slot conversion skipped.");
            ConfigureWisplightRecipe(db);
            if (wishbone != null) LogConfiguredItem(WishbonePrefabId, wishbone);
            if (wisplight != null) LogConfiguredItem("Wisplight", wisplight);
            if (emeraldCore != null) LogConfiguredItem("Emerald Core", emeraldCore);
        }

        /// <summary>
        /// Applies the Wishbone and Wisplight configuration to the database again without touching
        /// recipes. Capture keeps the first baseline, so repeating it doesn't overwrite the
        /// originals.
        /// </summary>
        internal static void ReconcileFinalItemTypes(ObjectDB db)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || db == null) return;
            var wishbone = FindItemDrop(db, WishbonePrefabId);
            if (wishbone != null) ConfigureWishbone(wishbone);
            var wisplight = FindItemDrop(db, WisplightPrefabId);
            if (wisplight != null) ConfigureWisplight(wisplight);
            if (Core.Configuration.UnboundConfig.FullDiagnosticsEnabled)
            {
                if (wishbone != null) LogConfiguredItem("ObjectDB-final Wishbone", wishbone);
                if (wisplight != null) LogConfiguredItem("ObjectDB-final Wisplight", wisplight);
            }
        }

        /// <summary>
        /// Scene prefabs are matched by name, not through the database. A prefab without an
        /// ItemDrop yields null, and GetShared turns that into a no-op.
        /// </summary>
        internal static void ReconcileSceneItemTypes(ZNetScene scene)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || scene == null || scene.m_prefabs == null)
                return;
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                var prefab = scene.m_prefabs[i];
                if (prefab == null) continue;
                if (string.Equals(prefab.name, WishbonePrefabId, StringComparison.Ordinal)) ConfigureWishbone(prefab.GetComponent<ItemDrop>());
                else if (string.Equals(prefab.name, WisplightPrefabId, StringComparison.Ordinal)) ConfigureWisplight(prefab.GetComponent<ItemDrop>());
            }
        }

        /// <summary>
        /// Only acts on the local player. Any other Player instance, including one passed while no
        /// local player exists, returns at once.
        /// </summary>
        internal static void ReconcileLocalPlayerInventory(Player player)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || player == null || player != Player.m_localPlayer)
                return;
            var inventory = player.GetInventory();
            var items = inventory != null ? inventory.GetAllItems() : null;
            if (items == null)
                return;
            int changed = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (ReconcileExplorationInventoryItem(items[i]))
                    changed++;
            }
            if (changed > 0)
                ModLog.DiagnosticInfo("Equipment", "Reconciled " + changed + " exploration accessory item(s) to the current ServerSync configuration.");
        }

        /// <summary>
        /// Brings one inventory item in line with its prefab's current shared data and returns true
        /// only if something changed.
        /// </summary>
        internal static bool ReconcileExplorationInventoryItem(ItemDrop.ItemData item)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || item == null || item.m_shared == null || item.m_dropPrefab == null)
                return false;

            string prefabId = item.m_dropPrefab.name;
            bool nativeTrinket;
            // The prefab's enabled flag decides the target type: Trinket when on, Utility when
            // off. Any other prefab returns false.
            if (string.Equals(prefabId, WishbonePrefabId, StringComparison.Ordinal)) nativeTrinket = ExplorationAccessoryConfig.WishboneEnabled;
            else if (string.Equals(prefabId, WisplightPrefabId, StringComparison.Ordinal)) nativeTrinket = ExplorationAccessoryConfig.WisplightEnabled;
            else return false;

            var prefab = item.m_dropPrefab.GetComponent<ItemDrop>();
            var expected = GetShared(prefab);
            if (expected == null)
                return false;

            var expectedType = nativeTrinket ? ItemDrop.ItemData.ItemType.Trinket : ItemDrop.ItemData.ItemType.Utility;
            // When the item uses the prefab's own SharedData object, every field already matches
            // by identity, so only the type needs checking.
            if (object.ReferenceEquals(item.m_shared, expected))
            {
                if (item.m_shared.m_itemType == expectedType) return false;
                item.m_shared.m_itemType = expectedType;
                return true;
            }

            var shared = item.m_shared;
            // For a separate SharedData, only type, description, max quality and eitr regen are
            // compared. Damage modifiers are copied only when one of those differed, so a
            // difference in modifiers alone isn't reported or copied.
            bool changed = shared.m_itemType != expectedType || shared.m_description != expected.m_description || shared.m_maxQuality != expected.m_maxQuality || shared.m_eitrRegenModifier != expected.m_eitrRegenModifier;
            shared.m_itemType = expectedType;
            shared.m_description = expected.m_description;
            shared.m_maxQuality = expected.m_maxQuality;
            shared.m_eitrRegenModifier = expected.m_eitrRegenModifier;
            if (changed)
                shared.m_damageModifiers = expected.m_damageModifiers != null ? new List<HitData.DamageModPair>(expected.m_damageModifiers) : null;
            return changed;
        }

        /// <summary>
        /// Replaces the first Utility label in a tooltip with the native trinket label. It only
        /// acts on Trinket items that are an enabled Wishbone or Wisplight.
        /// </summary>
        internal static void CorrectNativeTrinketTooltip(ItemDrop.ItemData item, ref string tooltip)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || item == null || item.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trinket || string.IsNullOrEmpty(tooltip))
                return;
            if ((!IsExactItem(item, WishbonePrefabId) || !ExplorationAccessoryConfig.WishboneEnabled) && (!IsExactItem(item, WisplightPrefabId) || !ExplorationAccessoryConfig.WisplightEnabled))
                return;

            string utility = Localization.instance != null ? Localization.instance.Localize("$itemtype_utility") : string.Empty;
            // Treats a missing translation, or an unresolved token still starting with "$", as
            // absent and falls back to the English label.
            if (string.IsNullOrEmpty(utility) || utility.StartsWith("$", StringComparison.Ordinal)) utility = "Utility item";
            int index = tooltip.IndexOf(utility, StringComparison.Ordinal);
            // If the localized label isn't in the tooltip, a second search uses the English
            // fallback.
            if (index < 0 && !string.Equals(utility, "Utility item", StringComparison.Ordinal))
            {
                utility = "Utility item";
                index = tooltip.IndexOf(utility, StringComparison.Ordinal);
            }
            if (index < 0)
                return;

            string replacement = Localization.instance != null ? Localization.instance.Localize("$tag_norlazo_native_trinket_item") : string.Empty;
            if (string.IsNullOrEmpty(replacement) || replacement.StartsWith("$", StringComparison.Ordinal)) replacement = "Trinket item";
            // Only the first match is replaced. For example, "A\nUtility item\nB" becomes
            // "A\nTrinket item\nB" when the replacement has no translation.
            tooltip = tooltip.Substring(0, index) + replacement + tooltip.Substring(index + utility.Length);
        }

        /// <summary>
        /// Sets the type without calling Capture, so Restore can't revert this item and no setting
        /// controls it.
        /// </summary>
        private static void ConfigureNativeTrinket(ItemDrop item)
        {
            var shared = GetShared(item);
            if (shared != null) shared.m_itemType = ItemDrop.ItemData.ItemType.Trinket;
        }

        private static void ConfigureWishbone(ItemDrop item) { ConfigureWishboneShared(GetShared(item)); }

        private static void ConfigureWishboneShared(ItemDrop.ItemData.SharedData shared)
        {
            if (shared == null)
                return;
            // When disabled, restores any baseline and then forces Utility even if no baseline
            // exists.
            if (!ExplorationAccessoryConfig.WishboneEnabled)
            {
                Restore(shared);
                shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
                return;
            }
            // Capture runs before the edits below, so the baseline holds the unedited values.
            Capture(shared);
            shared.m_itemType = ItemDrop.ItemData.ItemType.Trinket;
            shared.m_description = "$item_norlazo_wishbone_description\n<color=orange>$tag_norlazo_native_trinket_item</color>";
            // Poison is passed with the value 1 to the shared resistance editor.
            ResistanceEditUtil.SetResistance(shared, HitData.DamageType.Poison, 1);
        }

        private static void ConfigureWisplight(ItemDrop item) { ConfigureWisplightShared(GetShared(item)); }

        private static void ConfigureWisplightShared(ItemDrop.ItemData.SharedData shared)
        {
            if (shared == null)
                return;
            // Same disable path as the Wishbone: restore the baseline, then force Utility.
            if (!ExplorationAccessoryConfig.WisplightEnabled)
            {
                Restore(shared);
                shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
                return;
            }
            Capture(shared);
            shared.m_itemType = ItemDrop.ItemData.ItemType.Trinket;
            shared.m_description = "$item_norlazo_wisplight_description\n<color=orange>$tag_norlazo_native_trinket_item</color>";
            // Raises the quality cap so the recipe's per-level costs apply up to level 4, matching
            // the range cap in ApplyWisplightRange.
            shared.m_maxQuality = WisplightMaxQuality;
            shared.m_eitrRegenModifier = WisplightEitrRegenBonus;
            ResistanceEditUtil.SetResistance(shared, HitData.DamageType.Spirit, 1);
        }

        /// <summary>
        /// Edits every recipe that produces the Wisplight prefab, not just the first one.
        /// </summary>
        private static void ConfigureWisplightRecipe(ObjectDB db)
        {
            if (db.m_recipes == null) return;
            var eitr = FindItemDrop(db, "Eitr");
            bool found = false;
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                var recipe = db.m_recipes[i];
                if (!IsWisplightRecipe(recipe)) continue;
                found = true;
                if (!RecipeBaselines.TryGetValue(recipe, out RecipeBaseline baseline))
                {
                    // The baseline is taken on first sight of each recipe, before any edits, and
                    // is reused afterwards.
                    baseline = new RecipeBaseline { Requirements = recipe.m_resources, Amounts = new Dictionary<Piece.Requirement, RequirementState>() };
                    if (recipe.m_resources != null)
                        foreach (var requirement in recipe.m_resources) if (requirement != null) baseline.Amounts[requirement] = new RequirementState { Amount = requirement.m_amount, PerLevel = requirement.m_amountPerLevel, Recover = requirement.m_recover };
                    RecipeBaselines.Add(recipe, baseline);
                }
                if (!ExplorationAccessoryConfig.WisplightEnabled)
                {
                    // Restoring the original array reference removes an appended Eitr requirement.
                    // The amount loop then undoes the in-place per-level edits.
                    recipe.m_resources = baseline.Requirements;
                    foreach (var pair in baseline.Amounts)
                    {
                        if (pair.Key == null) continue;
                        pair.Key.m_amount = pair.Value.Amount; pair.Key.m_amountPerLevel = pair.Value.PerLevel; pair.Key.m_recover = pair.Value.Recover;
                    }
                    continue;
                }

                SetAmountPerLevel(recipe, "Wisp", WisplightWispsPerLevel);
                SetAmountPerLevel(recipe, "Silver", WisplightSilverPerLevel);
                // If Eitr is missing, the Wisp and Silver changes still apply and only the Eitr
                // scaling is skipped.
                if (eitr != null) EnsureRequirement(recipe, eitr, 0, WisplightEitrPerLevel);
                else ModLog.WarningOnce("accessory-demister-eitr-missing", "Eitr prefab not found; Wisplight upgrade recipe could not add Eitr scaling.");
            }
            // The warning fires only when no recipe matched at all.
            if (!found)
                ModLog.WarningOnce("accessory-demister-recipe-missing", "Wisplight recipe not found; item progression was configured but upgrade requirements were not changed.");
        }

        /// <summary>
        /// Matches the product's GameObject name exactly, so renamed clones of the item aren't
        /// treated as Wisplight recipes.
        /// </summary>
        private static bool IsWisplightRecipe(Recipe recipe)
        {
            return recipe != null && recipe.m_item != null && recipe.m_item.gameObject != null && string.Equals(recipe.m_item.gameObject.name, WisplightPrefabId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Changes only the first requirement whose resource name matches. A missing resource gets
        /// its own one-time warning, because the warning key includes the resource id.
        /// </summary>
        private static void SetAmountPerLevel(Recipe recipe, string resourcePrefabId, int amountPerLevel)
        {
            if (recipe == null || recipe.m_resources == null) return;
            for (int i = 0; i < recipe.m_resources.Length; i++)
            {
                var requirement = recipe.m_resources[i];
                if (requirement == null || requirement.m_resItem == null || requirement.m_resItem.gameObject == null)
                    continue;
                if (!string.Equals(requirement.m_resItem.gameObject.name, resourcePrefabId, StringComparison.Ordinal)) continue;
                requirement.m_amountPerLevel = amountPerLevel;
                return;
            }
            ModLog.WarningOnce("accessory-demister-requirement-missing:" + resourcePrefabId, "Wisplight recipe requirement '" + resourcePrefabId + "' was not found; its per-level cost was not changed.");
        }

        /// <summary>
        /// Updates a matching requirement in place, or else appends a new one. A null resource
        /// array is treated as empty.
        /// </summary>
        private static void EnsureRequirement(Recipe recipe, ItemDrop resource, int amount, int amountPerLevel)
        {
            if (recipe == null || resource == null) return;
            var current = recipe.m_resources ?? new Piece.Requirement[0];
            string resourcePrefabId = resource.gameObject != null ? resource.gameObject.name : string.Empty;
            for (int i = 0; i < current.Length; i++)
            {
                var requirement = current[i];
                if (requirement == null || requirement.m_resItem == null || requirement.m_resItem.gameObject == null)
                    continue;
                if (!string.Equals(requirement.m_resItem.gameObject.name, resourcePrefabId, StringComparison.Ordinal)) continue;
                requirement.m_amount = amount;
                requirement.m_amountPerLevel = amountPerLevel;
                return;
            }
            // A new array is built rather than resizing in place, so the array held as a baseline
            // stays unchanged. For example, three requirements become four, with Eitr at index 3.
            var updated = new Piece.Requirement[current.Length + 1];
            Array.Copy(current, updated, current.Length);
            // The appended requirement has recovery turned off.
            updated[current.Length] = new Piece.Requirement { m_resItem = resource, m_amount = amount, m_amountPerLevel = amountPerLevel, m_recover = false };
            recipe.m_resources = updated;
        }

        /// <summary>
        /// Adds the equipped trinket's damage modifiers to the result the caller is building. Only
        /// players qualify, and only when the trinket counts as an exploration trinket.
        /// </summary>
        internal static void ApplyTrinketDamageModifiers(Character character, ref HitData.DamageModifiers result)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment))
            return;
            var player = character as Player;
            if (player == null) return;
            var item = player.m_trinketItem;
            if (!IsNorlazoExplorationTrinket(item)) return;
            var shared = item.m_shared;
            if (shared == null || shared.m_damageModifiers == null || shared.m_damageModifiers.Count == 0) return;
            result.Apply(shared.m_damageModifiers);
        }

        /// <summary>
        /// Adds the trinket's eitr regen modifier to the running total. With Wisplight enabled this
        /// adds 0.1.
        /// </summary>
        internal static void ApplyTrinketEitrRegen(Player player, ref float result)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || player == null) return;
            var item = player.m_trinketItem;
            if (!IsNorlazoExplorationTrinket(item) || item.m_shared == null)
                return;

            result += item.m_shared.m_eitrRegenModifier;
        }

        /// <summary>
        /// Sets the force field range from the local player's equipped Wisplight quality. It
        /// returns without changes unless that trinket is the Wisplight.
        /// </summary>
        internal static void ApplyWisplightRange(Demister demister)
        {
            if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment) || demister == null || demister.m_forceField == null)
                return;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            var item = player.m_trinketItem;
            if (!IsExactItem(item, WisplightPrefabId))
                return;
            // The original range is recorded the first time each demister instance is seen, before
            // this method changes it.
            if (_localDemister != demister)
            {
                _localDemister = demister;
                _localDemisterOriginalRange = demister.m_forceField.endRange;
            }
            if (!ExplorationAccessoryConfig.WisplightEnabled)
            {
                demister.m_forceField.endRange = _localDemisterOriginalRange;
                return;
            }

            // Quality is clamped to 1..4 before the formula: quality 0 gives 15, quality 3 gives
            // 25, and quality 7 is clamped to 4 and gives 30.
            int quality = Mathf.Clamp(item.m_quality, 1, WisplightMaxQuality);
            demister.m_forceField.endRange = WisplightBaseRange + WisplightRangePerQuality * (quality - 1);
        }

        /// <summary>
        /// The Wishbone and Wisplight count only while their settings are on. The Emerald Core
        /// counts regardless of configuration.
        /// </summary>
        private static bool IsNorlazoExplorationTrinket(ItemDrop.ItemData item)
        {
            return (ExplorationAccessoryConfig.WishboneEnabled && IsExactItem(item, WishbonePrefabId))
                || (ExplorationAccessoryConfig.WisplightEnabled && IsExactItem(item, WisplightPrefabId))
                || IsExactItem(item, EmeraldCorePrefabId);
        }

        /// <summary>
        /// Identifies an item by its drop prefab name with ordinal comparison. Null items or items
        /// without a drop prefab never match.
        /// </summary>
        private static bool IsExactItem(ItemDrop.ItemData item, string prefabId)
        {
            return item != null && item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, prefabId, StringComparison.Ordinal);
        }

        private static ItemDrop.ItemData.SharedData GetShared(ItemDrop item)
        {
            return item != null && item.m_itemData != null ? item.m_itemData.m_shared : null;
        }

        /// <summary>
        /// Tries the database's name lookup first and accepts the result only on an exact ordinal
        /// name match, otherwise scans every item. The result is null when the prefab is missing or
        /// has no ItemDrop.
        /// </summary>
        private static ItemDrop FindItemDrop(ObjectDB db, string prefabId)
        {
            if (db == null || db.m_items == null || string.IsNullOrEmpty(prefabId)) return null;
            var exact = db.GetItemPrefab(prefabId);
            if (exact != null && string.Equals(exact.name, prefabId, StringComparison.Ordinal))
                return exact.GetComponent<ItemDrop>();
            for (int i = 0; i < db.m_items.Count; i++)
            {
                var prefab = db.m_items[i];
                if (prefab != null && string.Equals(prefab.name, prefabId, StringComparison.Ordinal))
                    return prefab.GetComponent<ItemDrop>();
            }
            return null;
        }

        /// <summary>
        /// Writes the item's final type, quality cap and equip status effect to the debug log.
        /// Nothing is written when the item has no shared data.
        /// </summary>
        private static void LogConfiguredItem(string label, ItemDrop item)
        {
            var shared = GetShared(item);
            if (shared == null) return;
            string effect = shared.m_equipStatusEffect != null ? shared.m_equipStatusEffect.name : "<none>";
            ModLog.Debug("Accessories", label + " configured: prefab='" + item.gameObject.name + "', type=" + shared.m_itemType + ", maxQuality=" + shared.m_maxQuality + ", equipStatusEffect='" + effect + "'.");
        }
    }

    /// <summary>
    /// Plain data holder with no logic. The nullable fields let an unset value be told apart from
    /// zero or false, ClearExistingResists defaults to true, and Resist maps each damage type to an
    /// integer value.
    /// </summary>
    public sealed class ItemOverride
    {
        public bool ClearExistingResists = true;
        public int? Armor, MaxDurability, DurabilityPerLevel;
        public float? ArmorPerLevel, UseDurabilityDrain, Movement, Sneak, Attack, Run, Dodge, Block, Swim, Jump, Eitr, SneakAdd, AttackAdd, RunAdd, DodgeAdd, BlockAdd, SwimAdd, JumpAdd, EitrAdd;
        public bool? ApplyItemTypePerks, ApplyArmorTypePerks, ResetCurrentDurabilityToMax;

        public Dictionary<HitData.DamageType, int> Resist;
    }
}
