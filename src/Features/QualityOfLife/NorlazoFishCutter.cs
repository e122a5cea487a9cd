/*
 * Cuts raw fish at the two named cooking stations by running the game's own Recipe_Fish1 through
 * InventoryGui.DoCrafting. The station prefix calls TryFillet with the item being used. Using a
 * knife crafts the full recipe. Using a fish narrows the recipe to the one requirement whose item
 * name matches that fish, and needs a knife somewhere in the inventory. The GUI's craft recipe and
 * upgrade item are swapped for a temporary copy and put back afterwards. Once a craft throws,
 * filleting stays off until Reset.
 */
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using System;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

/// Applies the vanilla Recipe_Fish1 through DoCrafting at cooking stations.
internal static class NorlazoFishCutter
{
    /// <summary>
    /// Set while DoCrafting runs, so a nested UseItem reaching TryFillet during the craft is passed
    /// back to the game instead of starting a second craft.
    /// </summary>
    private static bool _busy;
    /// <summary>
    /// Latched by the first exception in the craft and cleared only by Reset.
    /// </summary>
    private static bool _faulted;

    internal static bool TryFillet(Humanoid user, ItemDrop.ItemData item, ref bool result)
    {
        Player player = Player.m_localPlayer;
        InventoryGui gui = InventoryGui.instance;
        // Any failed precondition returns false, which lets the original CookingStation.UseItem
        // run as usual.
        if (_faulted || _busy || RawFishQolConfig.Enabled == null || !RawFishQolConfig.Enabled.Value ||
            player == null || user != player || item?.m_shared == null || !user.TakeInput() ||
            ObjectDB.instance == null || gui == null || player.m_inventory == null || !player.m_inventory.ContainsItem(item))
            return false;

        bool knife = IsKnife(item.m_shared);
        // Items that are neither a knife nor a Fish item type are left to the game's handler.
        if (!knife && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Fish) return false;

        Recipe original = null;
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            if (recipe != null && recipe.name == "Recipe_Fish1") { original = recipe; break; }
        // Without the Recipe_Fish1 recipe or its resource list, the station behaves as in the
        // unmodified game.
        if (original == null || original.m_resources == null) return false;

        Piece.Requirement selected = null;
        if (!knife)
        {
            foreach (Piece.Requirement requirement in original.m_resources)
                if (requirement != null && requirement.m_resItem != null && requirement.m_resItem.m_itemData != null &&
                    requirement.m_resItem.m_itemData.m_shared != null && requirement.m_resItem.m_itemData.m_shared.m_name == item.m_shared.m_name)
                { selected = requirement; break; }
            // A fish that is not among the recipe's requirements is left to the game's handler.
            if (selected == null) return false;

            bool hasKnife = false;
            foreach (ItemDrop.ItemData carried in player.m_inventory.GetAllItems())
                if (carried != null && IsKnife(carried.m_shared)) { hasKnife = true; break; }
            // With no knife carried, the use is still claimed (result true) and only a
            // missing-requirement message is shown, so the fish is not put on the station.
            if (!hasKnife)
            {
                player.Message(MessageHud.MessageType.TopLeft, "$msg_missingrequirement: $skill_knives", 0, null, false);
                result = true;
                return true;
            }
        }

        // The GUI's current recipe and upgrade item are saved because DoCrafting reads them from
        // the GUI, and the finally block restores them.
        Recipe previousRecipe = gui.m_craftRecipe;
        ItemDrop.ItemData previousUpgrade = gui.m_craftUpgradeItem;
        Recipe temporary = null;
        _busy = true;
        try
        {
            temporary = UnityEngine.Object.Instantiate(original);
            // Clearing the crafting station on the copy lets the craft run at a cooking station,
            // away from the station the recipe names.
            temporary.m_craftingStation = null;
            // For a fish, the copy keeps only the matching requirement, so one fish type is
            // processed; a knife keeps the full resource list.
            if (selected != null) temporary.m_resources = new[] { selected };
            gui.m_craftUpgradeItem = null;
            gui.m_craftRecipe = temporary;
            gui.DoCrafting(player);
        }
        catch (Exception ex)
        {
            _faulted = true;
            ModLog.WarningOnce("norlazo-fish-fillet", "Fish filleting disabled until world reset: " + ex);
        }
        finally
        {
            // Restored even after an exception, so the open crafting panel is not left pointing at
            // a destroyed recipe.
            if (gui != null) { gui.m_craftRecipe = previousRecipe; gui.m_craftUpgradeItem = previousUpgrade; }
            if (temporary != null) UnityEngine.Object.Destroy(temporary);
            _busy = false;
        }
        // Ownership is claimed even after a failure, so the vanilla handler never runs.
        result = true;
        return true;
    }

    private static bool IsKnife(ItemDrop.ItemData.SharedData data)
    {
        // A knife is any Knives-skill item of a one- or two-handed weapon type.
        if (data == null || data.m_skillType != Skills.SkillType.Knives) return false;
        switch (data.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return true;
            default: return false;
        }
    }

    internal static void Reset() { _busy = false; _faulted = false; }
}

/// Matches cooking stations by their exact prefab name.
[HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UseItem))]
internal static class NorlazoFishCookingStationPatch
{
    private static bool Prefix(CookingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        string prefab = __instance != null ? Utils.GetPrefabName(__instance.gameObject) : "";
        // Any other station prefab, including a null instance that yields an empty name, runs the
        // original method unchanged.
        if (prefab != "piece_cookingstation" && prefab != "piece_cookingstation_iron") return true;
        // A true from TryFillet means the use was handled, so the prefix returns false and skips
        // the original.
        return !NorlazoFishCutter.TryFillet(user, item, ref __result);
    }
}
