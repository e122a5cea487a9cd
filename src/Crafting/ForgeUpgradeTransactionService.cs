/*
 * Temporarily replaces a recipe's requirement array with a variant in which its single upgrader
 * token is swapped for the Upgrader prefab matching the target forge material and the token's
 * kind. TryBegin resolves the material for quality − 1 and caches, per recipe, the original array
 * and one variant per material index. It installs the variant and returns a Scope. End restores
 * the previous array, so every successful TryBegin must be paired with End. Non-forge requests
 * pass through untouched, while unresolved steps, a missing or duplicated token, or an invalid
 * prefab make TryBegin return false.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;
namespace Brivovel.Crafting;
internal static class ForgeUpgradeTransactionService
{
    /// <summary>
    /// Per-recipe record of the unmodified array plus variants indexed by the resolved material
    /// value.
    /// </summary>
    private sealed class RecipeCache
    {
        internal Piece.Requirement[] Original;
        internal readonly Piece.Requirement[][] Variants = new Piece.Requirement[8][];
        /// <summary>
        /// Uses reference comparison, so it tells whether the recipe's current array is the
        /// original or one this cache built. An installed variant is then not mistaken for a new
        /// original.
        /// </summary>
        internal bool Owns(Piece.Requirement[] resources)
        {
            if (resources == Original) return true;
            for (var i = 0; i < Variants.Length; i++)
                if (Variants[i] != null && resources == Variants[i]) return true;
            return false;
        }
    }
    /// <summary>
    /// Undo record for one swap; the default value (Active false) means nothing was changed.
    /// </summary>
    internal struct Scope
    {
        internal Recipe Recipe;
        internal Piece.Requirement[] Previous;
        internal bool Active;
    }
    private static readonly Dictionary<Recipe, RecipeCache> Cache = new();
    internal static bool IsForgeUpgrade(Player player, int quality)
    {
        // Only qualities above 1 count, and only at a station with m_upgrader set that the
        // upgrade-station service recognizes; a first craft (quality 1) never counts.
        if (quality <= 1 || player == null) return false;
        var station = player.GetCurrentCraftingStation();
        return station != null && station.m_upgrader && UpgradeStationCraftingService.IsUpgradeStation(station);
    }
    internal static bool TryBegin(Player player, Recipe recipe, int quality, out Scope scope)
    {
        scope = default;
        if (!IsForgeUpgrade(player, quality)) return true;
        if (recipe == null || recipe.m_item == null || !ForgeProgressionRules.TryResolveStep(quality - 1, out var targetMaterial)) return false;
        // If something other than the cached original or one of its variants now sits in
        // m_resources, the entry is rebuilt from that array and the old variants are dropped.
        if (!Cache.TryGetValue(recipe, out var state) || !state.Owns(recipe.m_resources))
        {
            state = new RecipeCache { Original = recipe.m_resources };
            Cache[recipe] = state;
        }
        if (state.Original == null) return false;

        int tokenIndex = -1;
        for (var i = 0; i < state.Original.Length; i++)
        {
            var req = state.Original[i];
            if (req == null || !req.m_upgraderResource) continue;
            // Exactly one entry marked m_upgraderResource is allowed, and it must pass
            // IsUpgraderRequirement. A second marked entry, an unrecognized one, or none at all
            // refuses the step.
            if (tokenIndex >= 0 || !EquipmentUpgradeRequirementService.IsUpgraderRequirement(req)) return false;
            tokenIndex = i;
        }
        if (tokenIndex < 0) return false;

        var token = state.Original[tokenIndex];
        var tokenName = Utils.GetPrefabName(token.m_resItem.gameObject);
        // A token name ending in "Armor" selects Armor and anything else selects Weapon; for
        // example, material 2 with an armor token looks up "Upgrader2Armor".
        var kind = tokenName.EndsWith("Armor", StringComparison.Ordinal) ? "Armor" : "Weapon";
        var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Upgrader" + targetMaterial + kind) : null;
        var upgrader = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (upgrader == null || upgrader.m_itemData == null || upgrader.m_itemData.m_shared == null)
        {
            // The warning key includes the prefab name, so each missing prefab is logged once,
            // while every attempt is still refused.
            ModLog.WarningOnce("forge-step-token-missing:" + targetMaterial + kind,
                "Forge of Potential: required Upgrader" + targetMaterial + kind + " is missing or invalid; refinement blocked.");
            return false;
        }

        var variant = state.Variants[targetMaterial];
        // The cached variant is reused only when its non-token entries are the original's own
        // objects and its token entry matches the upgrader and every copied field. Otherwise a new
        // variant is built.
        if (!MatchesNonTokenRequirements(state.Original, variant, tokenIndex) || variant[tokenIndex] == null ||
            variant[tokenIndex].m_resItem != upgrader ||
            variant[tokenIndex].m_amount != token.m_amount ||
            variant[tokenIndex].m_amountPerLevel != token.m_amountPerLevel ||
            variant[tokenIndex].m_extraAmountOnlyOneIngredient != token.m_extraAmountOnlyOneIngredient ||
            variant[tokenIndex].m_recover != token.m_recover)
        {
            // The clone is shallow, so all non-token requirement objects stay shared with the
            // original, which MatchesNonTokenRequirements relies on.
            variant = (Piece.Requirement[])state.Original.Clone();
            variant[tokenIndex] = new Piece.Requirement
            {
                m_resItem = upgrader,
                m_amount = token.m_amount,
                m_amountPerLevel = token.m_amountPerLevel,
                m_extraAmountOnlyOneIngredient = token.m_extraAmountOnlyOneIngredient,
                m_upgraderResource = true,
                m_recover = token.m_recover
            };
            state.Variants[targetMaterial] = variant;
        }
        // When the variant is already installed, for example during a nested call, no scope is
        // returned, so only the call that installed it restores the array.
        if (recipe.m_resources == variant) return true;
        scope = new Scope { Recipe = recipe, Previous = recipe.m_resources, Active = true };
        recipe.m_resources = variant;
        return true;
    }
    private static bool MatchesNonTokenRequirements(Piece.Requirement[] original, Piece.Requirement[] variant, int tokenIndex)
    {
        // A null, shorter or longer variant, or an out-of-range token index, counts as a mismatch;
        // the entries are then compared by reference.
        if (variant == null || variant.Length != original.Length || tokenIndex < 0 || tokenIndex >= variant.Length) return false;
        for (var i = 0; i < original.Length; i++)
            if (i != tokenIndex && original[i] != variant[i]) return false;
        return true;
    }
    internal static void End(Scope scope)
    {
        // Puts back whatever array was present before the swap, not necessarily the cached
        // original.
        if (scope.Active && scope.Recipe != null) scope.Recipe.m_resources = scope.Previous;
    }
    internal static void Reset() => Cache.Clear();
}
