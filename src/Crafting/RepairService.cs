/*
 * Decides whether items may be repaired at the local player's current crafting station, and
 * repairs every eligible damaged item in the inventory at once. CanRepair and RepairAll step aside
 * by returning true when a compatibility mod is present or the crafting feature is off. Otherwise
 * they give the decision themselves and return false. Both rely on CanRepairAtCurrentStation for
 * the per-item rules.
 */
using UnityEngine;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using Brivovel.Equipment;

namespace Brivovel.Crafting
{
    internal static class RepairService
    {
        internal static bool CanRepairAtCurrentStation(ItemDrop.ItemData item, Player player, CraftingStation currentCraftingStation)
        {
            if (item == null || player == null)
            {
                return false;
            }

            if (item.m_shared == null || !item.m_shared.m_canBeReparied)
            {
                return false;
            }

            // The no-cost cheat allows repair with no station at all.
            if (player.NoCostCheat())
            {
                return true;
            }

            if (currentCraftingStation == null || ObjectDB.instance == null)
            {
                return false;
            }

            Recipe recipe = ObjectDB.instance.GetRecipe(item);
            if (recipe == null)
            {
                return false;
            }

            // An item whose recipe names neither a crafting nor a repair station cannot be
            // repaired anywhere.
            if (recipe.m_craftingStation == null && recipe.m_repairStation == null)
            {
                return false;
            }

            // Stations are compared by name, so any station of that kind matches, and either the
            // repair station or the crafting station is accepted.
            bool stationMatches = (recipe.m_repairStation != null && recipe.m_repairStation.m_name == currentCraftingStation.m_name) ||
                                  (recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == currentCraftingStation.m_name);
            if (!stationMatches)
            {
                return false;
            }

            // Station level is capped at 4, so a level 5 station counts as 4: a recipe needing
            // level 3 passes, while one needing level 5 never does.
            int stationLevel = Mathf.Min(currentCraftingStation.GetLevel(true), 4);
            return stationLevel >= recipe.m_minStationLevel;
        }

        internal static bool CanRepair(ItemDrop.ItemData item, ref bool result)
        {
            // Returns true without setting result when the feature is bypassed; every other path
            // gives its decision through result and returns false.
            if (PathOfValheimanCompatibility.IsPresent() || !Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.Crafting)) return true;

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                result = false;
                return false;
            }

            result = CanRepairAtCurrentStation(item, player, player.GetCurrentCraftingStation());
            return false;
        }

        internal static bool RepairAll()
        {
            if (PathOfValheimanCompatibility.IsPresent() || !Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.Crafting)) return true;

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return false;
            }

            CraftingStation craftingStation = player.GetCurrentCraftingStation();
            // Without a station only the no-cost cheat lets repair go on; with one, the station
            // must be usable by the player.
            if (craftingStation == null && !player.NoCostCheat())
            {
                return false;
            }
            if (craftingStation != null && !craftingStation.CheckUsable(player, false))
            {
                return false;
            }

            int repairedItemsCount = 0;
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                if (!CanRepairAtCurrentStation(item, player, craftingStation))
                {
                    continue;
                }

                float maxDurability = item.GetMaxDurability();
                if (item.m_durability >= maxDurability)
                {
                    continue;
                }

                if (maxDurability > 0f)
                {
                    // Skill gain is the missing fraction of durability: 25 of 100 gives 0.75;
                    // items with zero max durability give none.
                    player.RaiseSkill(Skills.SkillType.Crafting, 1f - item.m_durability / maxDurability);
                }
                item.m_durability = maxDurability;
                repairedItemsCount++;
            }

            if (repairedItemsCount > 0)
            {
                // The belt hook runs once per repair action, not once per item.
                Brivovel.Equipment.BeltRuntimeService.OnRepair(player);
            }

            if (repairedItemsCount > 0)
            {
                if (craftingStation != null)
                {
                    craftingStation.m_repairItemDoneEffects.Create(craftingStation.transform.position, Quaternion.identity);
                }

                string messageKey = repairedItemsCount == 1
                    ? "$msg_repairall_single_bal"
                    : "$msg_repairall_multiple_bal";
                string message = Localization.instance != null
                    ? Localization.instance.Localize(messageKey)
                    : messageKey;
                // The localized text carries {0} for the count; if Localization is not ready, the
                // raw key is shown instead.
                message = message.Replace("{0}", repairedItemsCount.ToString());
                player.Message(MessageHud.MessageType.Center, message);
            }
            else
            {
                player.Message(MessageHud.MessageType.Center, "$msg_repairall_none_bal");
            }

            // Returns false on every path past the gate.
            return false;
        }
    }
}
