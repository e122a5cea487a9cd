/*
 * Keeps a snapshot of the editable fields of each ObjectDB recipe not owned by recipeFactory or
 * EquipmentRecipeCatalog, so the configured recipe edits can be reapplied from those first-seen
 * values. Apply takes a snapshot of each recipe the first time it sees it and then runs the
 * editors. ReapplyForFeatureChange also restores the snapshot before running the editors, so edits
 * do not stack on earlier results. Snapshots sit in one static dictionary keyed by Unity instance
 * ID and checked against the stored recipe reference. Forget drops one entry and Reset drops them
 * all.
 */
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using Brivovel.Crafting;
using UnityEngine;

namespace Brivovel.Core.Lifecycle;

internal static class ExistingRecipeEditService
{
    internal static void Prepare(ObjectDB db)
    {
        // If the item list is null the editors are not prepared, but Apply and
        // ReapplyForFeatureChange still go on to loop over the recipes.
        if (db == null || db.m_items == null) return;
        Launch.recipeEdits.Prepare(db.m_items);
    }

    internal static void Apply(ObjectDB db)
    {
        if (db == null || db.m_recipes == null) return;
        Prepare(db);
        for (int i = 0; i < db.m_recipes.Count; i++)
        {
            Recipe? recipe = db.m_recipes[i];
            // Recipes owned by recipeFactory or EquipmentRecipeCatalog are neither snapshotted nor
            // edited here.
            if (recipe == null || IsNorlazoAuthored(recipe)) continue;
            // Capture returns early when a matching entry already exists, so on a second Apply the
            // baseline still holds the values from before any edit.
            Capture(recipe);
            ApplyEditors(recipe);
        }
    }

    internal static void ReapplyForFeatureChange(ObjectDB db)
    {
        if (db == null || db.m_recipes == null) return;
        Prepare(db);
        for (int i = 0; i < db.m_recipes.Count; i++)
        {
            Recipe? recipe = db.m_recipes[i];
            if (recipe == null || IsNorlazoAuthored(recipe)) continue;
            Capture(recipe);
            // Restoring first means the editors start from the captured values. Without it, a
            // changed amount would be applied on top of the previous edit's result.
            Restore(recipe);
            ApplyEditors(recipe);
        }
    }

    internal static void Forget(Recipe? recipe)
    {
        // Once the entry is removed, the next Capture for that ID takes a fresh snapshot of
        // whatever values the recipe has then.
        if (recipe != null) Baselines.Remove(recipe.GetInstanceID());
    }

    internal static void Reset() => Baselines.Clear();

    private static bool IsNorlazoAuthored(Recipe recipe)
    {
        return recipe != null && (Launch.recipeFactory.Owns(recipe) || EquipmentRecipeCatalog.Owns(recipe));
    }

    private static void ApplyEditors(Recipe recipe)
    {
        // Editors run if either feature is on. With both off, ReapplyForFeatureChange leaves each
        // recipe at its restored baseline.
        if (FeatureGate.Enabled(RuntimeFeature.Crafting) || FeatureGate.Enabled(RuntimeFeature.Equipment))
            Launch.recipeEdits.ApplySingle(recipe);
    }

    private static void Capture(Recipe recipe)
    {
        int key = recipe.GetInstanceID();
        // An entry whose stored Owner is a different object with the same instance ID is treated
        // as stale and overwritten.
        if (Baselines.TryGetValue(key, out Entry? existing) && existing != null && ReferenceEquals(existing.Owner, recipe)) return;
        Baselines[key] = new Entry
        {
            Owner = recipe,
            Snapshot = new Snapshot
            {
                Enabled = recipe.m_enabled,
                CraftingStation = recipe.m_craftingStation,
                RepairStation = recipe.m_repairStation,
                MinStationLevel = recipe.m_minStationLevel,
                Amount = recipe.m_amount,
                Resources = CloneRequirements(recipe.m_resources),
                RequireOnlyOneIngredient = recipe.m_requireOnlyOneIngredient
            }
        };
    }

    /// <summary>
    /// Copies the array and each requirement, so later edits to the live recipe's requirements do
    /// not reach the snapshot. Null slots stay null, and a null array gives null.
    /// </summary>
    private static Piece.Requirement[]? CloneRequirements(Piece.Requirement[]? source)
    {
        if (source == null) return null;
        Piece.Requirement[] result = new Piece.Requirement[source.Length];
        for (int i = 0; i < source.Length; i++)
        {
            Piece.Requirement? req = source[i];
            if (req == null) continue;
            result[i] = new Piece.Requirement
            {
                m_resItem = req.m_resItem,
                m_amount = req.m_amount,
                m_amountPerLevel = req.m_amountPerLevel,
                m_extraAmountOnlyOneIngredient = req.m_extraAmountOnlyOneIngredient,
                m_upgraderResource = req.m_upgraderResource,
                m_recover = req.m_recover
            };
        }
        return result;
    }

    private static void Restore(Recipe recipe)
    {
        if (!Baselines.TryGetValue(recipe.GetInstanceID(), out Entry? entry) || entry == null || !ReferenceEquals(entry.Owner, recipe) || entry.Snapshot == null) return;
        Snapshot snapshot = entry.Snapshot;
        recipe.m_enabled = snapshot.Enabled;
        recipe.m_craftingStation = snapshot.CraftingStation;
        recipe.m_repairStation = snapshot.RepairStation;
        recipe.m_minStationLevel = snapshot.MinStationLevel;
        recipe.m_amount = snapshot.Amount;
        // Cloning again gives the recipe its own copy, which keeps the stored baseline untouched
        // for the next restore.
        recipe.m_resources = CloneRequirements(snapshot.Resources);
        recipe.m_requireOnlyOneIngredient = snapshot.RequireOnlyOneIngredient;
    }

    private static readonly Dictionary<int, Entry> Baselines = new();

    private sealed class Entry
    {
        internal Recipe? Owner;
        internal Snapshot? Snapshot;
    }

    private sealed class Snapshot
    {
        internal bool Enabled;
        internal CraftingStation? CraftingStation;
        internal CraftingStation? RepairStation;
        internal int MinStationLevel;
        internal int Amount;
        internal Piece.Requirement[]? Resources;
        internal bool RequireOnlyOneIngredient;
    }
}
