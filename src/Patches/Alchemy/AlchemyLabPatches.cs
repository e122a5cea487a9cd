/*
 * Harmony hooks that keep an active Alchemy lab session in charge of the inventory window. While
 * the lab UI is active, the Show postfix reapplies the lab view, UpdateRecipe is replaced by the
 * lab's own tick, and clicks on the player's grid go to reagent selection. Hiding the inventory
 * ends any session. The three guarded hooks log a failure once under a fixed key and close the
 * session, so the game's normal inventory behaviour resumes.
 */
using Brivovel.Alchemy;
using Brivovel.Core.Diagnostics;
using HarmonyLib;

namespace Brivovel.Patches.Alchemy
{
    [HarmonyPatch]
    internal static class AlchemyLabPatches
    {
        [HarmonyPatch(typeof(InventoryGui), "Show")]
        [HarmonyPostfix]
        private static void InventoryGuiShowPostfix(InventoryGui __instance)
        {
            if (!AlchemyLabUiController.Active) return;
            try { AlchemyLabUiController.ReassertAfterInventoryShow(__instance); }
            catch (System.Exception exception)
            {
                ModLog.ErrorOnce("alchemy-inventory-show-failed", "[Alchemy] Could not restore lab view; closing Alchemy session: " + exception);
                AlchemyLabService.Close();
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        [HarmonyPrefix]
        private static bool InventoryGuiUpdateRecipePrefix(InventoryGui __instance, Player player, float dt)
        {
            if (!AlchemyLabUiController.Active) return true;
            // Returning false skips the game's UpdateRecipe, so while the lab UI is active its
            // tick fully replaces the regular recipe update.
            try { AlchemyLabUiController.Tick(__instance, player, dt); return false; }
            catch (System.Exception exception)
            {
                ModLog.ErrorOnce("alchemy-inventory-tick-failed", "[Alchemy] UI heartbeat failed; falling back to regular crafting: " + exception);
                AlchemyLabService.Close();
                // Returning true after closing lets the original UpdateRecipe run in this same
                // call, so the frame is not lost.
                return true;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        [HarmonyPrefix]
        private static bool InventoryGuiOnSelectedItemPrefix(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
        {
            if (!AlchemyLabUiController.Active) return true;
            InventoryGui gui = InventoryGui.instance;
            // Only clicks in the player's own grid are intercepted. Container grids, and calls
            // made while no InventoryGui instance exists, fall through to the original handler.
            if (gui == null || grid != gui.m_playerGrid) return true;
            // The controller's return value decides whether the game's own selection logic still
            // runs.
            try { return AlchemyLabUiController.HandlePlayerInventorySelection(gui, grid, item, mod); }
            catch (System.Exception exception)
            {
                ModLog.ErrorOnce("alchemy-inventory-selection-failed", "[Alchemy] Failed to select reagent; closing Alchemy UI: " + exception);
                AlchemyLabService.Close();
                return true;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "Hide")]
        [HarmonyPrefix]
        private static void InventoryGuiHidePrefix()
        {
            // This checks HasSession rather than Active, so a session is closed even when its UI
            // is not the active view.
            if (AlchemyLabService.HasSession) AlchemyLabService.Close();
        }
    }
}
