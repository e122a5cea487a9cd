/*
 * Reconciles live game content when a feature toggle changes, with one handler per feature. Only
 * the crafting handler does its work inline: it adds or releases recipes on the live object
 * database, then reapplies recipe edits, re-sorts, and rebuilds the runtime recipe registry. The
 * other handlers hand off to a feature service or the vendor builder, and some also log the new
 * state.
 */
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Lifecycle;
using Brivovel.Core.Runtime;
using Brivovel.Equipment;
using UnityEngine;

namespace Brivovel.Core.Configuration
{
    internal static class FeatureExposureCoordinator
    {
        internal static void OnCraftingChanged(bool enabled)
        {
            ObjectDB db = ObjectDB.instance;
            // An invalid object database leaves nothing to reconcile, so no recipe step runs and
            // nothing is logged.
            if (!ObjectDbContentService.IsValid(db)) return;

            if (enabled)
            {
                var recipes = Launch.recipeFactory.CreateRecipes(db.m_items, Assets.AssetRegistry.Items);
                Launch.databaseAddMethods.AddFinalRecipes(db, recipes);
            }
            else
            {
                Launch.recipeFactory.ReleaseCraftingRecipes(db);
            }

            // Edits are reapplied after recipes are added or released so they see the final set.
            // Sorting and rebuilding come last so the registry matches that order.
            ExistingRecipeEditService.ReapplyForFeatureChange(db);
            db.m_recipes.Sort(ObjectDbContentService.SortRecipesForRuntime);
            RuntimeRegistry.Recipes.Rebuild(db);
            ModLog.Debug("Feature", "Crafting exposure reconciled: " + (enabled ? "enabled" : "disabled"));
        }

        internal static void OnRingsChanged(bool enabled)
        {
            RingRuntimeService.OnFeatureChanged(enabled);
        }

        internal static void OnPortalsChanged(bool enabled)
        {
            Brivovel.Features.MetalScrapTeleportService.Apply(ObjectDB.instance, enabled);
            ModLog.Debug("Feature", "Metal scrap teleportability: " + (enabled ? "enabled" : "disabled"));
        }

        internal static void OnBuildableTradersChanged(bool enabled)
        {
            Launch.vendorBuilder.ReapplyBuildableTraderOffers();
            ModLog.Debug("Feature", "Buildable trader whistle offers reconciled: " + (enabled ? "enabled" : "disabled"));
        }

        internal static void OnFarmingChanged(bool enabled)
        {
            Features.Farming.FarmingUtilityService.OnFeatureChanged(enabled);
        }
    }
}
