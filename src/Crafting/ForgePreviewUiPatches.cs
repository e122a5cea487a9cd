using HarmonyLib;
using UnityEngine;
using Brivovel.Features.Interface;

namespace Brivovel.Crafting;

/// <summary>
/// Paired native lifecycle hooks for the optional forge-result projection.
/// Bindings and service state remain owned outside the UI factory.
/// </summary>
[HarmonyPatch]
internal static class ForgePreviewUiPatches
{
    /// <summary>
    /// Runs last so the preview reflects the recipe panel after every other postfix has changed it.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe),
        new[] { typeof(Player), typeof(float) })]
    [HarmonyPriority(Priority.Last)]
    [HarmonyPostfix]
    static void InventoryGui_UpdateRecipe(InventoryGui __instance)
    {
        ForgePreviewUiService.Refresh(__instance);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    [HarmonyPostfix]
    static void InventoryGui_Hide()
    {
        // Closing the GUI detaches the preview so it does not outlive the panel.
        ForgePreviewUiService.Detach();
    }
}
