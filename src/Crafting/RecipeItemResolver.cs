/*
 * Turns configured item ids into game objects for recipe building. A null result tells the caller
 * to skip that recipe. Each miss is also recorded in the fallback registry and logged once per key
 * at debug level.
 */
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Crafting;

internal static class RecipeItemResolver
{
    internal static GameObject ResolveOutputPrefab(string outputPrefab, string recipeName)
    {
        GameObject prefab = ContentResolver.FindPrefab(outputPrefab);
        // A prefab without an ItemDrop component is treated as missing.
        if (prefab != null && prefab.GetComponent<ItemDrop>() != null) return prefab;
        string recipe = recipeName ?? "<unknown>";
        string output = outputPrefab ?? "<null>";
        MissingItemFallbackRegistry.Record(output, "RecipeOutput:" + recipe);
        ModLog.DebugOnce("recipe-output-missing:" + recipe + ":" + output, "Recipes", "Recipe output is unavailable; recipe skipped safely. Recipe='" + recipe + "', output='" + output + "'.");
        return null;
    }

    internal static Piece.Requirement CreateRequirement(string itemId, int amount, int amountPerLevel, bool recover, string context)
    {
        ItemDrop drop = !string.IsNullOrEmpty(itemId) ? ContentResolver.FindItemDrop(itemId) : null;
        if (drop == null)
        {
            // Unresolved ids are recorded with their context before any amount check, so a missing
            // item is reported even when its amount is also invalid.
            MissingItemFallbackRegistry.Record(itemId, context);
            ModLog.DebugOnce("recipe-requirement-missing:" + (context ?? "<unknown>") + ":" + (itemId ?? "<null>"), "Recipes", "Recipe requirement unresolved; recipe will be skipped. Item='" + (itemId ?? "<null>") + "', context='" + (context ?? "<unknown>") + "'.");
            return null;
        }
        // Rejects negative values and the case where both values are zero. A base amount of 0 with
        // 1 per level is still accepted.
        if (amount < 0 || amountPerLevel < 0 || (amount == 0 && amountPerLevel == 0))
        {
            ModLog.WarningOnce("recipe-requirement-invalid-amount:" + (context ?? "<unknown>") + ":" + itemId, "Recipe requirement has an invalid amount; edit rejected. Item='" + itemId + "', amount=" + amount.ToString() + ", perLevel=" + amountPerLevel.ToString() + ", context='" + (context ?? "<unknown>") + "'.");
            return null;
        }
        return new Piece.Requirement { m_resItem = drop, m_amount = amount, m_amountPerLevel = amountPerLevel, m_recover = recover };
    }
}
