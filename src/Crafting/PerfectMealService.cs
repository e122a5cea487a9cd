/*
 * Builds and tracks "Perfect" variants of food items. For a given ObjectDB it clones each eligible
 * source item under a derived id and gives the clone its own copy of the shared item data. It then
 * prefixes the clone's name, extends its description and scales its food stats. A few uncooked
 * materials are also derived from finished foods so they can serve as sources. PerfectByBase maps
 * source ids to variants, Generated keeps every created prefab in creation order, and
 * CraftRollSources holds the ids that may roll a Perfect result when crafted. InitializeObjectDb
 * runs first, the reconcile methods later pick up new recipes and stat changes, and Reset clears
 * all state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static Brivovel.Core.Launch;
using UnityEngine;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Runtime;
using Brivovel.Core.Assets;

namespace Brivovel.Crafting;

internal static class PerfectMealService
{
    /// <summary>
    /// Maps a source item id to its Perfect prefab, which is either a clone made here or a prefab
    /// with the derived id already present in the database.
    /// </summary>
    private static readonly Dictionary<string, GameObject> PerfectByBase = new(StringComparer.Ordinal);
    /// <summary>
    /// Every prefab created here, in creation order; ReconcileCraftableRecipeSources relies on that
    /// order to add only the tail created during its own pass.
    /// </summary>
    private static readonly List<GameObject> Generated = new();
    /// <summary>
    /// Source ids allowed to roll a Perfect result at craft time; membership alone is not enough,
    /// since CanRollPerfectAtCraft also requires a PerfectByBase entry.
    /// </summary>
    private static readonly HashSet<string> CraftRollSources = new(StringComparer.Ordinal);
    /// <summary>
    /// object.MemberwiseClone is protected, so it is fetched by reflection to make shallow copies
    /// of SharedData.
    /// </summary>
    private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    /// <summary>
    /// Last database initialized; repeated calls with the same instance return early, and Reset
    /// clears it so the next call runs in full.
    /// </summary>
    private static ObjectDB _ownerDb;

    internal static IReadOnlyList<GameObject> GeneratedPrefabs => Generated;

    internal static void InitializeObjectDb(ObjectDB db)
    {
        if (db == null || ReferenceEquals(_ownerDb, db))
        {
            return;
        }

        _ownerDb = db;
        GoodMealStatusService.Ensure(db);
        // Prepared bases are created before the catalog loop so EnsurePerfectClone can find them
        // as sources, either in the database or by name in Generated.
        EnsureGeneratedPreparedBase(db, "TrollMushroomPie_bal", "TrollMushroomPieUncooked_bal", "$tag_trollmushroompie_uncooked_bal", "$tag_trollmushroompie_uncooked_bal_description");
        EnsureGeneratedPreparedBase(db, "CrowRootPie_bal", "CrowRootPieUncooked_bal", "$tag_crowrootpie_uncooked_bal", "$tag_crowrootpie_uncooked_bal_description");
        EnsureGeneratedPreparedBase(db, "CrabCheeseBake_bal", "CrabCheeseBakeUncooked_bal", "$tag_crabcheesebake_uncooked_bal", "$tag_crabcheesebake_uncooked_bal_description");
        foreach (string id in PerfectMealCatalog.EnumerateAllPerfectSourceIds())
        {
            EnsurePerfectClone(db, id);
            if (PerfectMealCatalog.CanRollPerfectAtCraft(id))
            {
                CraftRollSources.Add(id);
            }
        }

        // Adds the whole Generated list, including anything created for an earlier database, since
        // nothing but Reset clears it.
        if (Generated.Count > 0)
        {
            databaseAddMethods.AddItems(db, Generated);
        }
    }

    internal static void RegisterGeneratedPrefabsInScene(PrefabRegistrationService.Session registration)
    {
        if (registration == null || Generated.Count == 0)
        {
            return;
        }

        // Passes every generated prefab under one source label; nothing is registered before some
        // prefab has been generated.
        registration.RegisterRange(Generated, "NORLAZO.Cooking.PerfectMeals");
    }

    internal static bool CanRollPerfectAtCraft(string baseId)
    {
        // True only when the id was marked rollable and a Perfect prefab actually exists for it,
        // so a source whose clone failed never rolls.
        return !string.IsNullOrEmpty(baseId)
               && CraftRollSources.Contains(baseId)
               && PerfectByBase.ContainsKey(baseId);
    }

    internal static int ReconcileCraftableRecipeSources(ObjectDB db)
    {
        if (db == null || db.m_recipes == null)
        {
            return 0;
        }

        // Remembering the count lets the clones made in this pass be taken afterwards as the tail
        // of Generated.
        int before = Generated.Count;
        int rollableAdded = 0;
        foreach (Recipe recipe in db.m_recipes)
        {
            if (recipe == null
                || !recipe.m_enabled
                || recipe.m_item == null
                || recipe.m_item.m_itemData?.m_shared == null)
            {
                continue;
            }

            // A recipe item without a GameObject gives an empty id, which IsCraftablePerfectSource
            // rejects.
            string id = recipe.m_item.gameObject != null ? recipe.m_item.gameObject.name : string.Empty;
            if (!IsCraftablePerfectSource(id, recipe.m_item.m_itemData.m_shared))
            {
                continue;
            }

            EnsurePerfectClone(db, id);
            // HashSet.Add returns false for ids already present, so only newly rollable sources
            // are counted; the ContainsKey check skips sources whose clone could not be made.
            if (PerfectByBase.ContainsKey(id) && CraftRollSources.Add(id))
            {
                rollableAdded++;
            }
        }

        if (Generated.Count > before)
        {
            // Example: 10 prefabs before and 13 after gives GetRange(10, 3), so only the three new
            // clones are added here.
            List<GameObject> appended = Generated.GetRange(before, Generated.Count - before);
            databaseAddMethods.AddItems(db, appended);
        }

        if (rollableAdded > 0)
        {
            ModLog.DiagnosticInfo("Cooking", "Perfect Meal recipe-source reconciliation added " + rollableAdded + " craftable source(s).");
        }
        return rollableAdded;
    }

    internal static int ReconcileBalancedFoodStats(ObjectDB db)
    {
        if (db == null)
        {
            return 0;
        }

        int changed = 0;
        // Each Perfect prefab is recomputed from the source's current stats and overwritten rather
        // than multiplied, so running this again does not compound the multiplier.
        foreach (KeyValuePair<string, GameObject> pair in PerfectByBase)
        {
            GameObject sourcePrefab = db.GetItemPrefab(pair.Key);
            GameObject perfectPrefab = pair.Value;
            ItemDrop sourceDrop = sourcePrefab != null ? sourcePrefab.GetComponent<ItemDrop>() : null;
            ItemDrop perfectDrop = perfectPrefab != null ? perfectPrefab.GetComponent<ItemDrop>() : null;
            if (sourceDrop == null || perfectDrop == null || sourceDrop.m_itemData == null || perfectDrop.m_itemData == null
                || sourceDrop.m_itemData.m_shared == null || perfectDrop.m_itemData.m_shared == null)
            {
                continue;
            }

            ItemDrop.ItemData.SharedData sourceShared = sourceDrop.m_itemData.m_shared;
            ItemDrop.ItemData.SharedData perfectShared = perfectDrop.m_itemData.m_shared;
            // A reused existing prefab may hold the very SharedData of its source; writing to it
            // would then change the original item too.
            if (ReferenceEquals(sourceShared, perfectShared))
            {
                ModLog.WarningOnce("perfect-meal-shared-data:" + pair.Key, "[Cooking] Perfect Meal shares original item stats; refusing to modify " + pair.Key);
                continue;
            }

            // Example: a consumable with 30 food and a multiplier of 1.5 gets 45 food; a
            // non-consumable, or one with no positive food, stamina or eitr, uses a multiplier of
            // 1.
            float multiplier = sourceShared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                               && (sourceShared.m_food > 0f || sourceShared.m_foodStamina > 0f || sourceShared.m_foodEitr > 0f)
                                   ? CookingContentConfig.EffectivePerfectMealStatMultiplier
                                   : 1f;
            // The Perfect variant of OilBase_bal is always a material with no food values and no
            // consume effect.
            bool isOilBase = string.Equals(pair.Key, "OilBase_bal", StringComparison.Ordinal);
            perfectShared.m_itemType = isOilBase ? ItemDrop.ItemData.ItemType.Material : sourceShared.m_itemType;
            perfectShared.m_food = isOilBase ? 0f : sourceShared.m_food * multiplier;
            perfectShared.m_foodStamina = isOilBase ? 0f : sourceShared.m_foodStamina * multiplier;
            perfectShared.m_foodEitr = isOilBase ? 0f : sourceShared.m_foodEitr * multiplier;
            perfectShared.m_foodRegen = isOilBase ? 0f : sourceShared.m_foodRegen;
            perfectShared.m_foodBurnTime = isOilBase ? 0f : sourceShared.m_foodBurnTime;
            perfectShared.m_consumeStatusEffect = isOilBase ? null : sourceShared.m_consumeStatusEffect;
            perfectShared.m_name = "$tag_perfect_meal_prefix_bal " + sourceShared.m_name;
            perfectShared.m_description = string.Equals(pair.Key, "OilBase_bal", StringComparison.Ordinal)
                ? "$tag_perfectoilbase_bal_description"
                : sourceShared.m_description + "\n$tag_perfect_meal_description_bal";
            changed++;
        }

        if (changed > 0)
        {
            ModLog.DiagnosticInfo("Cooking", "Reconciled " + changed + " Perfect Meal prefab(s) after final food balance.");
        }
        return changed;
    }

    internal static bool RollPerfect(Player player, string baseId)
    {
        if (!CookingContentConfig.PerfectMealsEnabled || !CanRollPerfectAtCraft(baseId))
        {
            return false;
        }

        // Example: a skill factor of 0.5 and a maximum chance of 0.2 give a 10% chance; Clamp01
        // caps the chance at 1, and a zero or negative chance never succeeds.
        float chance = CookingSkillResolver.GetFactor(player) * CookingContentConfig.EffectivePerfectMealMaxChance;
        return chance > 0f && UnityEngine.Random.value < Mathf.Clamp01(chance);
    }

    internal static GameObject GetPerfectPrefab(string baseId)
    {
        // A null id becomes an empty key, which EnsurePerfectClone never stores, so it returns
        // null instead of throwing.
        return PerfectByBase.TryGetValue(baseId ?? string.Empty, out GameObject value) ? value : null;
    }

    internal static string BuildPerfectId(string baseId)
    {
        if (string.IsNullOrEmpty(baseId))
        {
            return string.Empty;
        }

        // Example: CrowRootPie_bal becomes PerfectCrowRootPie_bal, and an id without the suffix,
        // such as Bread, becomes PerfectBread_bal.
        string stem = baseId.EndsWith("_bal", StringComparison.Ordinal) ? baseId.Substring(0, baseId.Length - 4) : baseId;
        return "Perfect" + stem + "_bal";
    }

    internal static bool IsPerfectId(string prefabId)
    {
        // Matches by prefix and suffix only, so any id shaped that way counts, whether or not it
        // was made here.
        return !string.IsNullOrEmpty(prefabId)
               && prefabId.StartsWith("Perfect", StringComparison.Ordinal)
               && prefabId.EndsWith("_bal", StringComparison.Ordinal);
    }

    internal static void Reset()
    {
        PerfectByBase.Clear();
        Generated.Clear();
        CraftRollSources.Clear();
        _ownerDb = null;
    }

    private static bool IsCraftablePerfectSource(string prefabId, ItemDrop.ItemData.SharedData shared)
    {
        // Perfect ids are rejected so that variants are never made from variants.
        if (string.IsNullOrEmpty(prefabId) || shared == null || IsPerfectId(prefabId) || shared.m_questItem)
        {
            return false;
        }

        // Listed foods and catalog entries are accepted before the suffix and food-value checks,
        // so they may be materials or _bal items.
        if (ContainsOrdinal(FoodList.Names, prefabId) || PerfectMealCatalog.CanRollPerfectAtCraft(prefabId))
        {
            return true;
        }
        // Any other _bal item qualifies only through the two lists above.
        if (prefabId.EndsWith("_bal", StringComparison.Ordinal))
        {
            return false;
        }

        if (shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable
            || (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f))
        {
            return false;
        }

        // Remaining consumables with some food value are accepted unless the lower-cased id
        // contains a drink-like word; for example an id containing Mead is skipped.
        string lower = prefabId.ToLowerInvariant();
        return !lower.Contains("mead") && !lower.Contains("wine") && !lower.Contains("cider")
               && !lower.Contains("potion") && !lower.Contains("elixir") && !lower.Contains("tonic")
               && !lower.Contains("flask") && !lower.Contains("draught") && !lower.Contains("brew");
    }

    private static bool ContainsOrdinal(string[] values, string value)
    {
        if (values == null || string.IsNullOrEmpty(value))
        {
            return false;
        }
        for (int i = 0; i < values.Length; i++)
        {
            if (string.Equals(values[i], value, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    private static void EnsureGeneratedPreparedBase(ObjectDB db, string finalFoodId, string preparedId, string nameToken, string descriptionToken)
    {
        // An existing prefab under the prepared id takes precedence, so nothing is generated when
        // the database already supplies it.
        if (db.GetItemPrefab(preparedId) != null)
        {
            return;
        }

        GameObject sourcePrefab = db.GetItemPrefab(finalFoodId);
        ItemDrop sourceDrop = sourcePrefab != null ? sourcePrefab.GetComponent<ItemDrop>() : null;
        if (sourceDrop == null || sourceDrop.m_itemData == null || sourceDrop.m_itemData.m_shared == null)
        {
            ModLog.DebugOnce("perfect-prepared-source-missing:" + finalFoodId, "Cooking", "Prepared-food source is unavailable; runtime derivative skipped. Prepared=" + preparedId + ", source=" + finalFoodId + ".");
            return;
        }

        GameObject clone = CloneItem(sourcePrefab, preparedId);
        if (clone == null)
        {
            return;
        }
        ItemDrop drop = clone.GetComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = nameToken;
        shared.m_description = descriptionToken;
        // The copy keeps the look of the finished food but becomes a material with no food values
        // or consume effect.
        shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
        shared.m_food = 0f;
        shared.m_foodStamina = 0f;
        shared.m_foodEitr = 0f;
        shared.m_foodRegen = 0f;
        shared.m_foodBurnTime = 0f;
        shared.m_consumeStatusEffect = null;
        // Besides joining Generated, the clone goes into the database at once, so the catalog loop
        // can find it by id.
        Generated.Add(clone);
        databaseAddMethods.AddItems(db, new[] { clone });
    }

    private static void EnsurePerfectClone(ObjectDB db, string baseId)
    {
        if (string.IsNullOrEmpty(baseId) || PerfectByBase.ContainsKey(baseId))
        {
            return;
        }

        GameObject basePrefab = db.GetItemPrefab(baseId);
        if (basePrefab == null)
        {
            // Falls back to prefabs generated here with a matching name, for sources the database
            // lookup did not find.
            for (int i = 0; i < Generated.Count && basePrefab == null; i++)
            {
                if (Generated[i] != null && string.Equals(Generated[i].name, baseId, StringComparison.Ordinal))
                {
                    basePrefab = Generated[i];
                }
            }
        }
        ItemDrop sourceDrop = basePrefab != null ? basePrefab.GetComponent<ItemDrop>() : null;
        if (sourceDrop == null || sourceDrop.m_itemData == null || sourceDrop.m_itemData.m_shared == null)
        {
            ModLog.DebugOnce("perfect-source-missing:" + baseId, "Cooking", "Perfect Meal source is unavailable; derivative skipped: " + baseId + ".");
            return;
        }

        string perfectId = BuildPerfectId(baseId);
        // A Perfect prefab already in the database is reused as is, with no name or stat changes;
        // ReconcileBalancedFoodStats later skips it if it shares the source's data.
        GameObject existing = db.GetItemPrefab(perfectId);
        if (existing != null)
        {
            PerfectByBase[baseId] = existing;
            return;
        }

        GameObject perfectPrefab = CloneItem(basePrefab, perfectId);
        if (perfectPrefab == null)
        {
            return;
        }
        ItemDrop.ItemData.SharedData shared = perfectPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        // The clone's SharedData starts as a copy of the source's, so these edits leave the source
        // untouched.
        shared.m_name = "$tag_perfect_meal_prefix_bal " + sourceDrop.m_itemData.m_shared.m_name;
        shared.m_description = sourceDrop.m_itemData.m_shared.m_description + "\n$tag_perfect_meal_description_bal";
        if (string.Equals(baseId, "OilBase_bal", StringComparison.Ordinal))
        {
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
            shared.m_consumeStatusEffect = null;
            shared.m_description = "$tag_perfectoilbase_bal_description";
        }
        // Only items with some positive food, stamina or eitr are scaled; regeneration and burn
        // time are copied unscaled.
        if (sourceDrop.m_itemData.m_shared.m_food > 0f || sourceDrop.m_itemData.m_shared.m_foodStamina > 0f || sourceDrop.m_itemData.m_shared.m_foodEitr > 0f)
        {
            float multiplier = CookingContentConfig.EffectivePerfectMealStatMultiplier;
            shared.m_food *= multiplier;
            shared.m_foodStamina *= multiplier;
            shared.m_foodEitr *= multiplier;
        }
        // The clone is not added to the database here; callers add it from Generated.
        PerfectByBase[baseId] = perfectPrefab;
        Generated.Add(perfectPrefab);
    }

    private static GameObject CloneItem(GameObject source, string id)
    {
        GameObject clone = Brivovel.Core.Runtime.PrefabCloneService.Clone(source, id, true, true);
        ItemDrop cloneDrop = clone != null ? clone.GetComponent<ItemDrop>() : null;
        if (cloneDrop == null || cloneDrop.m_itemData == null || cloneDrop.m_itemData.m_shared == null)
        {
            if (clone != null) UnityEngine.Object.Destroy(clone);
            return null;
        }

        // A shallow copy of SharedData is swapped in so edits made by callers stay on the clone;
        // references inside it, such as the consume status effect, remain shared with the source.
        ItemDrop.ItemData.SharedData shared = CloneShared(cloneDrop.m_itemData.m_shared);
        if (shared == null)
        {
            UnityEngine.Object.Destroy(clone);
            return null;
        }
        cloneDrop.m_itemData.m_shared = shared;
        // Points the item's drop prefab at the clone itself.
        cloneDrop.m_itemData.m_dropPrefab = clone;
        return clone;
    }

    private static ItemDrop.ItemData.SharedData CloneShared(ItemDrop.ItemData.SharedData source)
    {
        try
        {
            // Any reflection failure returns null, and CloneItem then destroys the partly built
            // clone.
            return MemberwiseCloneMethod?.Invoke(source, null) as ItemDrop.ItemData.SharedData;
        }
        catch
        {
            return null;
        }
    }
}
