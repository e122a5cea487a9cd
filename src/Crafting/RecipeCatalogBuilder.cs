using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Turns a RecipeSpec into a Recipe for one output prefab. Used by the equipment catalog and
    /// by RecipeFactory's authored catalog pass.
    /// </summary>
    internal static class RecipeCatalogBuilder
    {
        /// <summary>
        /// Returns null for a null item or spec, a station that cannot be resolved (unless the
        /// fallback station is allowed), an unresolved ingredient or a recipe left with no
        /// requirement. Repeated items keep their first line. A recipe of the migrated recipe
        /// factories logs its requirements under RecipeFactory.
        /// </summary>
        internal static Recipe Create(GameObject item, RecipeSpec spec, string recipeName, bool requireOnlyOneIngredient, bool useFallbackStation, bool recover, bool useMigratedRecipeFactories)
        {
            if (item == null || spec == null)
                return null;

            ItemDrop output = item.GetComponent<ItemDrop>();
            if (output == null)
                return null;

            CraftingStation station = useFallbackStation ? TableMapper.GetStation(spec.Station) : TableMapper.GetStationOrNull(spec.Station);
            if (station == null)
            {
                ModLog.DebugOnce("recipe-station-missing:" + recipeName, "Recipes", "Recipe station is unavailable; recipe skipped. Recipe='" + recipeName + "', station='" + spec.Station + "'.");
                return null;
            }

            var requirements = new List<Piece.Requirement>(spec.Requirements.Length);
            var seen = new HashSet<ItemDrop>();
            for (int i = 0; i < spec.Requirements.Length; i++)
            {
                RequirementSpec line = spec.Requirements[i];
                if (line == null)
                    continue;

                Piece.Requirement requirement = RecipeItemResolver.CreateRequirement(line.Item, line.Amount, line.PerLevel, recover, (useMigratedRecipeFactories ? "RecipeFactory." : "RecipeCatalogBuilder.") + recipeName);
                if (requirement == null)
                    return null;

                if (seen.Add(requirement.m_resItem))
                    requirements.Add(requirement);
            }

            if (requirements.Count == 0)
            {
                ModLog.Warning("No valid requirements found for recipe: " + recipeName);
                return null;
            }

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = recipeName;
            recipe.m_item = output;
            recipe.m_amount = spec.Amount;
            recipe.m_enabled = spec.Enabled;
            recipe.m_craftingStation = station;
            recipe.m_repairStation = station;
            recipe.m_minStationLevel = spec.StationLevel;
            recipe.m_requireOnlyOneIngredient = requireOnlyOneIngredient;
            recipe.m_resources = requirements.ToArray();
            return recipe;
        }
    }
}
