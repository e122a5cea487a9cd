/*
 * Adds upgrade recipes to the game's list of available recipes. A recipe qualifies when its
 * product can reach a quality above 1 and shares its name with an item in the local player's
 * inventory. Complete first collects the names of such inventory items into a set. It then scans
 * every recipe in ObjectDB and applies the same enabled-or-seasonal, DLC, search-filter and
 * station checks the list normally uses. Each recipe that passes is appended once to the list it
 * was given, and that list is mutated in place.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Crafting
{
    internal static class ForgeUpgradeRecipeAvailabilityService
    {
        internal static void Complete(Player player, List<Recipe> available)
        {
            InventoryGui gui = InventoryGui.instance;
            // Acts only for the local player while the inventory GUI is off its craft tab, and
            // only once the GUI and the recipe database exist.
            if (player == null || player != Player.m_localPlayer || available == null || gui == null || gui.InCraftTab() || ObjectDB.instance == null || ObjectDB.instance.m_recipes == null)
                return;

            CraftingStation normalStation = player.GetCurrentCraftingStation();
            if (normalStation == null)
                return;

            bool upgrade = UpgradeStationCraftingService.IsUpgradeStation(normalStation);
            // Vanilla treats an upgrade-capable forge craft tab as special and does not show
            // normal upgrade recipes there.
            if (upgrade && UpgradeStationCraftingService.IsForgeCraftTabSelected())
                return;
            // A station that is not an upgrade station but has m_upgrader set is left unchanged.
            if (!upgrade && normalStation.m_upgrader)
                return;

            // Build a compact eligible-item index; the recipe scan then performs only O(1) lookups.
            HashSet<string> eligibleNames = new HashSet<string>(StringComparer.Ordinal);
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                if (item != null && item.m_shared != null && item.m_shared.m_maxQuality > 1)
                    eligibleNames.Add(item.m_shared.m_name);
            }

            if (eligibleNames.Count == 0)
                return;

            // Seeded from the incoming list, so recipes already shown, and any added earlier in
            // this scan, are never appended twice.
            HashSet<Recipe> existing = new HashSet<Recipe>(available);
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                ItemDrop.ItemData product = recipe != null && recipe.m_item != null ? recipe.m_item.m_itemData : null;
                if (product == null || product.m_shared == null || product.m_shared.m_maxQuality <= 1 || !eligibleNames.Contains(product.m_shared.m_name) || existing.Contains(recipe))
                    continue;

                // Preserve the exact normal visibility gates so inventory lookup never changes semantics.
                if (!recipe.m_enabled && (player.m_currentSeason == null || !player.m_currentSeason.Recipes.Contains(recipe)))
                    continue;
                if (!string.IsNullOrEmpty(product.m_shared.m_dlc) && !DLCMan.instance.IsDLCInstalled(product.m_shared.m_dlc))
                    continue;
                if (!MatchesFilter(recipe))
                    continue;

                // Outside an upgrade station the game's station-distance check still applies.
                if (!upgrade && !player.RequiredCraftingStation(recipe, 2, false))
                    continue;

                bool qualityResource = false;
                if (recipe.m_resources != null)
                {
                    foreach (Piece.Requirement requirement in recipe.m_resources)
                    {
                        if (requirement != null && requirement.m_upgraderResource && EquipmentUpgradeRequirementService.IsUpgraderRequirement(requirement))
                        {
                            qualityResource = true;
                            break;
                        }
                    }
                }

                // At an upgrade station, a recipe is added only if at least one requirement is
                // flagged m_upgraderResource and accepted by IsUpgraderRequirement. Elsewhere that
                // flag is ignored, and the station check above decides instead.
                if (upgrade && !qualityResource)
                    continue;

                existing.Add(recipe);
                // Complete the exact base-game list. Existing scroll views, selection and scrollbar
                // handling then behave the same as a naturally available upgrade recipe.
                available.Add(recipe);
            }
        }

        /// <summary>
        /// With no active search filters, every recipe passes. Otherwise a recipe passes when any
        /// non-empty filter, lowercased, is a substring of the lowercased prefab name, the raw name
        /// token or the localized name. For example, the filter "Sword" matches a localized name
        /// containing "sword".
        /// </summary>
        private static bool MatchesFilter(Recipe recipe)
        {
            if (Player.s_FilterCraft.Count == 0)
                return true;

            string prefabName = recipe.m_item.name.ToLower();
            string itemName = recipe.m_item.m_itemData.m_shared.m_name.ToLower();
            string localizedItem = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name).ToLower();
            foreach (string filter in Player.s_FilterCraft)
            {
                if (string.IsNullOrEmpty(filter))
                    continue;

                string filterName = filter.ToLower();
                if (prefabName.Contains(filterName) || itemName.Contains(filterName) || localizedItem.Contains(filterName))
                    return true;
            }

            return false;
        }
    }
}
