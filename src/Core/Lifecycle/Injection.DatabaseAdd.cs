/*
 * Registers items, recipes and status effects into the game's ObjectDB without disturbing entries
 * already there. Each Add method first indexes the current contents by name, hash or reference,
 * then appends candidates that do not clash and returns how many it added or changed.
 * AddFinalRecipes can instead replace an existing recipe of the same name, recording the displaced
 * one so RemoveOrRestoreFinalRecipe can put it back. That map and the known-recipe sets are
 * instance state kept across calls. Each Add method returns 0 until the database passes
 * IsObjectDbValid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Crafting;
using UnityEngine;

namespace Brivovel.Core.Lifecycle;

public sealed class DatabaseAddMethods
{
    /// <summary>
    /// A candidate is skipped when an item with the same name exists, with a warning if it is a
    /// different object. It is also skipped when a different name gives the same StableHash value,
    /// with an error. No renaming is tried, and UpdateRegisters runs only if at least one item was
    /// added.
    /// </summary>
    public int AddItems(ObjectDB db, IEnumerable<GameObject?>? items)
    {
        if (!IsObjectDbValid(db) || items is null) return 0;
        Dictionary<string, GameObject> byName = new(StringComparer.Ordinal);
        Dictionary<int, GameObject> byHash = new();
        for (int i = 0; i < db.m_items.Count; i++)
        {
            GameObject? existing = db.m_items[i];
            if (existing == null || string.IsNullOrEmpty(existing.name)) continue;
            // When the existing list holds a name twice, the first occurrence becomes the recorded
            // owner.
            if (!byName.ContainsKey(existing.name)) byName.Add(existing.name, existing);
            int hash = BrivovelHashCompat.StableHash(existing.name);
            if (!byHash.ContainsKey(hash)) byHash.Add(hash, existing);
        }

        int added = 0;
        foreach (GameObject? candidate in items)
        {
            if (candidate == null || string.IsNullOrEmpty(candidate.name)) continue;
            ItemDrop? drop = candidate.GetComponent<ItemDrop>();
            // Only prefabs with an ItemDrop carrying shared item data are accepted.
            if (drop == null || drop.m_itemData is null || drop.m_itemData.m_shared is null) continue;

            if (byName.TryGetValue(candidate.name, out GameObject? owner))
            {
                if (!ReferenceEquals(owner, candidate))
                    ModLog.WarningOnce("objectdb-item-name-duplicate:" + candidate.name, "ObjectDB item ID already exists; preserving first registration: '" + candidate.name + "'.");
                continue;
            }

            int hashId = BrivovelHashCompat.StableHash(candidate.name);
            if (byHash.TryGetValue(hashId, out GameObject? hashOwner))
            {
                string hashOwnerName = hashOwner != null ? hashOwner.name : "<null>";
                ModLog.ErrorOnce("objectdb-item-hash-collision:" + hashId, "ObjectDB stable-hash collision; candidate skipped without renaming. hash=" + hashId + ", existing='" + hashOwnerName + "', candidate='" + candidate.name + "'.");
                continue;
            }

            db.m_items.Add(candidate);
            // Adding the new item to both indexes means later candidates in the same batch are
            // checked against it too.
            byName.Add(candidate.name, candidate);
            byHash.Add(hashId, candidate);
            added++;
        }

        if (added > 0) db.UpdateRegisters();
        return added;
    }

    /// <summary>
    /// Returns false only for null. An enabled recipe without a complete non-free cost is disabled
    /// and still returns true, so callers register it in its disabled state. Already disabled
    /// recipes are not checked.
    /// </summary>
    private static bool EnsureNonFreeRecipe(Recipe? recipe)
    {
        if (recipe == null) return false;
        if (!recipe.m_enabled) return true;
        if (RecipeRequirementValidator.HasCompleteNonFreeCost(recipe)) return true;

        recipe.m_enabled = false;
        ModLog.WarningOnce(
            "norlazo-invalid-recipe-cost:" + recipe.name,
            "NORLAZO recipe disabled: free/incomplete material requirements: '" + recipe.name + "'.");
        return true;
    }

    /// <summary>
    /// Append-only: a candidate already present by reference or by name is skipped, never replaced.
    /// The instance sets are cleared on each call, so they reflect only the database passed in.
    /// </summary>
    public int AddRecipes(ObjectDB db, IReadOnlyList<Recipe?>? recipes)
    {
        if (!IsObjectDbValid(db) || recipes is null || recipes.Count == 0) return 0;
        List<Recipe> current = db.m_recipes;
        _knownRecipeReferences.Clear();
        _knownRecipeNames.Clear();
        for (int i = 0; i < current.Count; i++)
        {
            Recipe? recipe = current[i];
            if (recipe == null) continue;
            _knownRecipeReferences.Add(recipe);
            if (!string.IsNullOrEmpty(recipe.name)) _knownRecipeNames.Add(recipe.name);
        }

        int count = 0;
        for (int i = 0; i < recipes.Count; i++)
        {
            Recipe? candidate = recipes[i];
            if (candidate == null || candidate.m_item == null) continue;
            if (!EnsureNonFreeRecipe(candidate)) continue;
            if (_knownRecipeReferences.Contains(candidate)) continue;
            if (!string.IsNullOrEmpty(candidate.name) && _knownRecipeNames.Contains(candidate.name)) continue;
            current.Add(candidate);
            _knownRecipeReferences.Add(candidate);
            if (!string.IsNullOrEmpty(candidate.name)) _knownRecipeNames.Add(candidate.name);
            count++;
        }
        return count;
    }

    /// <summary>
    /// Unlike AddRecipes, a name match swaps the candidate into the existing recipe's slot, keeping
    /// its list position. The return value counts both replacements and appends.
    /// </summary>
    public int AddFinalRecipes(ObjectDB db, IReadOnlyList<Recipe?>? recipes)
    {
        if (!IsObjectDbValid(db) || recipes is null || recipes.Count == 0) return 0;

        List<Recipe> current = db.m_recipes;
        Dictionary<string, int> byName = new(StringComparer.Ordinal);
        HashSet<Recipe> known = new(ReferenceComparer<Recipe>.Instance);

        for (int i = 0; i < current.Count; i++)
        {
            Recipe? recipe = current[i];
            if (recipe == null) continue;
            known.Add(recipe);
            // Only the first index of each name is recorded, so a replacement targets the earliest
            // recipe with that name.
            if (!string.IsNullOrEmpty(recipe.name) && !byName.ContainsKey(recipe.name)) byName.Add(recipe.name, i);
        }

        int changed = 0;
        for (int i = 0; i < recipes.Count; i++)
        {
            Recipe? candidate = recipes[i];
            if (candidate == null || candidate.m_item == null) continue;
            if (!EnsureNonFreeRecipe(candidate)) continue;
            if (known.Contains(candidate)) continue;

            if (!string.IsNullOrEmpty(candidate.name) && byName.TryGetValue(candidate.name, out int existingIndex))
            {
                Recipe existing = current[existingIndex];
                if (!ReferenceEquals(existing, candidate))
                {
                    current[existingIndex] = candidate;
                    // If this candidate already has a recorded displaced recipe, the earlier
                    // record is kept rather than overwritten.
                    if (existing != null && !_displacedRecipeByReplacement.ContainsKey(candidate)) _displacedRecipeByReplacement.Add(candidate, existing);
                    known.Remove(existing!);
                    known.Add(candidate);
                    changed++;
                }
                continue;
            }

            current.Add(candidate);
            known.Add(candidate);
            // The index is Count - 1 because the candidate was just appended, so a later candidate
            // with the same name in this batch replaces this one.
            if (!string.IsNullOrEmpty(candidate.name)) byName[candidate.name] = current.Count - 1;
            changed++;
        }
        return changed;
    }

    /// <summary>
    /// A recipe that replaced another through AddFinalRecipes is swapped back for the displaced
    /// recipe in the same slot. Any other recipe is simply removed. The mapping is dropped even
    /// when the recipe is no longer in the list.
    /// </summary>
    public void RemoveOrRestoreFinalRecipe(ObjectDB? db, Recipe? recipe)
    {
        if (db == null || db.m_recipes is null || recipe == null) return;
        int index = db.m_recipes.IndexOf(recipe);
        if (_displacedRecipeByReplacement.TryGetValue(recipe, out Recipe? displaced))
        {
            if (index >= 0) db.m_recipes[index] = displaced;
            _displacedRecipeByReplacement.Remove(recipe);
            return;
        }
        if (index >= 0) db.m_recipes.RemoveAt(index);
    }

    public int AddStatusEffects(ObjectDB db, IEnumerable<StatusEffect?>? statusEffects)
    {
        if (!IsObjectDbValid(db) || statusEffects is null) return 0;
        // Creates the list when it is null, so the indexing loop below can run on an empty
        // database list.
        db.m_StatusEffects ??= new List<StatusEffect>();

        Dictionary<int, StatusEffect> byHash = new();
        Dictionary<string, StatusEffect> byName = new(StringComparer.Ordinal);
        for (int i = 0; i < db.m_StatusEffects.Count; i++)
        {
            StatusEffect? existing = db.m_StatusEffects[i];
            if (existing == null) continue;
            int hash = existing.NameHash();
            if (!byHash.ContainsKey(hash)) byHash.Add(hash, existing);
            if (!string.IsNullOrEmpty(existing.name) && !byName.ContainsKey(existing.name)) byName.Add(existing.name, existing);
        }

        int added = 0;
        foreach (StatusEffect? candidate in statusEffects)
        {
            if (candidate == null) continue;
            // A name match is skipped silently, unlike items, which log a warning.
            if (!string.IsNullOrEmpty(candidate.name) && byName.TryGetValue(candidate.name, out _)) continue;

            // The hash check is still needed because two different names can share a NameHash
            // value.
            int hash = candidate.NameHash();
            if (byHash.TryGetValue(hash, out StatusEffect? hashOwner))
            {
                string owner = hashOwner != null ? hashOwner.name : "<null>";
                ModLog.ErrorOnce("objectdb-status-hash-collision:" + hash, "StatusEffect stable-hash collision; candidate skipped without renaming. hash=" + hash + ", existing='" + owner + "', candidate='" + candidate.name + "'.");
                continue;
            }

            db.m_StatusEffects.Add(candidate);
            byHash.Add(hash, candidate);
            if (!string.IsNullOrEmpty(candidate.name)) byName.Add(candidate.name, candidate);
            added++;
        }
        return added;
    }

    private static bool IsObjectDbValid(ObjectDB db)
    {
        // The database counts as ready only when the item list is non-empty and GetItemPrefab
        // finds "Amber". Until then every Add method returns 0.
        return db != null && db.m_items != null && db.m_recipes != null && db.m_items.Count > 0 && db.GetItemPrefab("Amber") != null;
    }

    private readonly HashSet<Recipe> _knownRecipeReferences = new(ReferenceComparer<Recipe>.Instance);
    private readonly HashSet<string> _knownRecipeNames = new(StringComparer.Ordinal);
    /// <summary>
    /// Keys are replacement recipes and values are the recipes they displaced, both compared by
    /// reference.
    /// </summary>
    private readonly Dictionary<Recipe, Recipe> _displacedRecipeByReplacement = new(ReferenceComparer<Recipe>.Instance);

    /// <summary>
    /// An identity comparer, so the sets and map ignore any Equals override on the element type.
    /// RuntimeHelpers.GetHashCode supplies the matching identity hash.
    /// </summary>
    private sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
    {
        internal static readonly ReferenceComparer<T> Instance = new();
        public bool Equals(T? x, T? y) => ReferenceEquals(x, y);
        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
