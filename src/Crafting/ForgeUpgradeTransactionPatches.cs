/*
 * Routes the availability, requirement, preview and craft steps of forge upgrades through
 * ForgeUpgradeTransactionService, which may swap a recipe's requirement array for one carrying the
 * upgrader token of the target quality. Every hooked step except the availability postfix and the
 * button check begins a scope in its prefix and ends it in a finalizer. The swap therefore lasts
 * only for that call and is undone even if it throws. When TryBegin refuses, the requirement test
 * returns false, the preview marks the quality as not allowed, and both the craft press and the
 * commit are skipped.
 */
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using Brivovel.Features.Interface;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
namespace Brivovel.Crafting;
[HarmonyPatch]
internal static class ForgeUpgradeTransactionPatches
{
    [HarmonyPatch(typeof(Player), nameof(Player.GetAvailableRecipes))]
    [HarmonyPostfix]
    static void CompleteOwnedRecipes(Player __instance, List<Recipe> available)
        => ForgeUpgradeRecipeAvailabilityService.Complete(__instance, available);

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe),
        new[] { typeof(Player), typeof(float) })]
    [HarmonyPostfix]
    static void EnforceSupportedQuality(InventoryGui __instance, Player player)
    {
        var current = __instance.m_selectedRecipe.ItemData;
        // IsForgeUpgrade is asked about quality + 1, the level the upgrade would produce. The
        // button is disabled once the selected item is already at or above MaximumQuality; new
        // crafts with no selected item are untouched.
        if (current != null && ForgeUpgradeTransactionService.IsForgeUpgrade(player, current.m_quality + 1) &&
            current.m_quality >= ForgeProgressionRules.MaximumQuality)
            __instance.m_craftButton.interactable = false;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements),
        new[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
    static class Requirements
    {
        [HarmonyPrefix]
        static bool Prefix(Player __instance, Recipe recipe, bool discover, int qualityLevel, ref bool __result,
            out ForgeUpgradeTransactionService.Scope __state)
        {
            // The out parameter must be set on every path. A default scope has Active false, so
            // the finalizer's End does nothing for it.
            __state = default;
            // Discovery checks skip the transaction and test the unchanged requirements. A refused
            // step skips the original and makes HaveRequirements return false.
            if (discover || ForgeUpgradeTransactionService.TryBegin(__instance, recipe, qualityLevel, out __state))
                return true;
            __result = false;
            return false;
        }
        [HarmonyFinalizer]
        static void Finalizer(ForgeUpgradeTransactionService.Scope __state) => ForgeUpgradeTransactionService.End(__state);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirementList))]
    static class Preview
    {
        [HarmonyPrefix]
        static void Prefix(InventoryGui __instance, int quality, Player player, ref bool allowedQuality,
            out ForgeUpgradeTransactionService.Scope __state)
        {
            // On refusal TryBegin leaves __state at its default, so the finalizer does nothing,
            // and the list is drawn with allowedQuality false.
            if (!ForgeUpgradeTransactionService.TryBegin(player, __instance.m_selectedRecipe.Recipe, quality, out __state))
                allowedQuality = false;
        }
        [HarmonyFinalizer]
        static void Finalizer(ForgeUpgradeTransactionService.Scope __state) => ForgeUpgradeTransactionService.End(__state);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed))]
    static class StartCraft
    {
        [HarmonyPrefix]
        static bool Prefix(InventoryGui __instance, out ForgeUpgradeTransactionService.Scope __state)
        {
            var current = __instance.m_selectedRecipe.ItemData;
            // The target is one above the selected item's quality, or 1 for a new craft. Returning
            // false skips OnCraftPressed entirely.
            return ForgeUpgradeTransactionService.TryBegin(Player.m_localPlayer, __instance.m_selectedRecipe.Recipe,
                current != null ? current.m_quality + 1 : 1, out __state);
        }
        [HarmonyFinalizer]
        static void Finalizer(ForgeUpgradeTransactionService.Scope __state) => ForgeUpgradeTransactionService.End(__state);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting), new[] { typeof(Player) })]
    static class Commit
    {
        [HarmonyPrefix]
        static bool Prefix(InventoryGui __instance, Player player, out ForgeUpgradeTransactionService.Scope __state)
        {
            // Unlike the other hooks, which read m_selectedRecipe, the commit reads the craft
            // fields m_craftUpgradeItem and m_craftRecipe.
            var current = __instance.m_craftUpgradeItem;
            return ForgeUpgradeTransactionService.TryBegin(player, __instance.m_craftRecipe,
                current != null ? current.m_quality + 1 : 1, out __state);
        }
        [HarmonyFinalizer]
        static void Finalizer(ForgeUpgradeTransactionService.Scope __state) => ForgeUpgradeTransactionService.End(__state);
    }
}
