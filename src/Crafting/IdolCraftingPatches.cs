/*
 * Connects the inventory GUI's show, hide, tab, recipe and craft methods to the upgrade-station
 * and idol crafting services. Opening the GUI prepares station state and presses the craft tab
 * when the forge craft tab is selected; pressing the upgrade tab enters upgrade mode, and hiding
 * restores it. Six GUI methods each run inside a normal-craft scope that the prefix opens and a
 * finalizer closes, so the flag the scope sets is reset even when the method throws. The recipe
 * list is filtered before the native method builds it, and DoCrafting passes a CraftState from
 * BeginCraft to FinishCraft.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Crafting;

/// <summary>
/// Owns paired UI and craft-commit hooks for consumable and upgrade-station modes.
/// </summary>
[HarmonyPatch]
internal static class IdolCraftingPatches
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    static void InventoryGui_Show_UpgradeStationCraftTab(InventoryGui __instance)
    {
        UpgradeStationCraftingService.PrepareForShow();
        // Called after PrepareForShow, so the OnTabCraftPressed hook below enters craft mode and
        // opens its scope on prepared state.
        if (UpgradeStationCraftingService.IsForgeCraftTabSelected()) __instance.OnTabCraftPressed();
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabUpgradePressed))]
    [HarmonyPrefix]
    static void InventoryGui_OnTabUpgradePressed_UpgradeStation()
    {
        // As a prefix, this switches the mode before the native tab handler runs.
        UpgradeStationCraftingService.EnterUpgradeMode();
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    [HarmonyPrefix]
    static void InventoryGui_Hide_UpgradeStation()
    {
        // Restores upgrade mode before the native Hide runs.
        UpgradeStationCraftingService.RestoreUpgradeMode();
    }

    [HarmonyPatch]
    private static class InventoryGui_DoCrafting_IdolChance
    {
        static System.Reflection.MethodBase TargetMethod()
            => AccessTools.Method(typeof(InventoryGui), "DoCrafting", new[] { typeof(Player) });

        static void Prefix(InventoryGui __instance, Player player, ref IdolCraftingService.CraftState __state)
        {
            // The postfix receives this state and runs only when DoCrafting returns normally.
            __state = IdolCraftingService.BeginCraft(__instance, player);
        }

        static void Postfix(IdolCraftingService.CraftState __state)
        {
            IdolCraftingService.FinishCraft(__state);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabCraftPressed))]
    private static class InventoryGui_OnTabCraftPressed_UpgradeStation
    {
        static void Prefix(out UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            UpgradeStationCraftingService.EnterCraftMode();
            // Craft mode is entered first, so the scope is opened while already in craft mode.
            __state = UpgradeStationCraftingService.BeginNormalCraftScope();
        }

        [HarmonyFinalizer]
        static Exception Finalizer(Exception __exception, UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            // Returning __exception rethrows any exception unchanged after the scope has ended; it
            // is null when the method succeeded.
            UpgradeStationCraftingService.EndNormalCraftScope(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel), new[] { typeof(bool) })]
    private static class InventoryGui_UpdateCraftingPanel_UpgradeStationCraftScope
    {
        static void Prefix(out UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            // Covers the whole native panel update, including any calls it makes to the other
            // scoped methods.
            __state = UpgradeStationCraftingService.BeginNormalCraftScope();
        }

        [HarmonyFinalizer]
        static Exception Finalizer(Exception __exception, UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            UpgradeStationCraftingService.EndNormalCraftScope(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList),
        new[] { typeof(List<Recipe>) })]
    private static class InventoryGui_UpdateRecipeList_UpgradeStationFilter
    {
        static void Prefix(ref List<Recipe> recipes, out UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            __state = UpgradeStationCraftingService.BeginNormalCraftScope();
            // Reassigning the ref argument makes the native UpdateRecipeList build from the
            // filtered list; the scope is opened before filtering.
            recipes = UpgradeStationCraftingService.FilterCraftRecipes(recipes);
        }

        [HarmonyFinalizer]
        static Exception Finalizer(Exception __exception, UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            UpgradeStationCraftingService.EndNormalCraftScope(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe),
        new[] { typeof(Player), typeof(float) })]
    private static class InventoryGui_UpdateRecipe_UpgradeStationCraftScope
    {
        static void Prefix(out UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            // Same pairing as the other scoped hooks, around the per-frame recipe update.
            __state = UpgradeStationCraftingService.BeginNormalCraftScope();
        }

        [HarmonyFinalizer]
        static Exception Finalizer(Exception __exception, UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            UpgradeStationCraftingService.EndNormalCraftScope(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed))]
    private static class InventoryGui_OnCraftPressed_UpgradeStationCraftScope
    {
        static void Prefix(out UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            // Opens the scope before the native craft-button handler runs.
            __state = UpgradeStationCraftingService.BeginNormalCraftScope();
        }

        [HarmonyFinalizer]
        static Exception Finalizer(Exception __exception, UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            UpgradeStationCraftingService.EndNormalCraftScope(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting), new[] { typeof(Player) })]
    private static class InventoryGui_DoCrafting_UpgradeStationCraftScope
    {
        static void Prefix(out UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            // Opens the scope around the craft commit; the idol hook above also patches DoCrafting
            // independently.
            __state = UpgradeStationCraftingService.BeginNormalCraftScope();
        }

        [HarmonyFinalizer]
        static Exception Finalizer(Exception __exception, UpgradeStationCraftingService.UpgraderFlagScope __state)
        {
            UpgradeStationCraftingService.EndNormalCraftScope(__state);
            return __exception;
        }
    }
}
