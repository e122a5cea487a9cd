/*
 * Hooks tooltips, inventory changes, recipe lists and icon grids so interface services can add
 * equipment comparisons, new-recipe markers and quality numbers, and keeps a recipe-list cache
 * coherent. The recipe-list prefix decides whether the game rebuilds the list at all. The postfix
 * and finalizer invalidate the cached signature when that decision did not end in a completed
 * rebuild. Inventory changes on the local player drop the comparison and quality-icon caches, so
 * the next tooltip or icon pass recomputes them. The two display patches find their target methods
 * by reflection when patching.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core;
using Brivovel.Features.Interface;
using HarmonyLib;
namespace Brivovel.Patches.Features
{
/// <summary>
/// Interface QoL integration: tooltip comparison, new recipe markers and recipe list caching.
/// </summary>
[HarmonyPatch]
internal static class InterfaceQoLPatches
{
/// <summary>
/// Priority.Last makes this postfix run after other postfixes, so the comparison is appended to the
/// finished tooltip text.
/// </summary>
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
[HarmonyPriority(Priority.Last)]
[HarmonyPostfix]
static void ItemData_GetTooltip_CompactCompare(ItemDrop.ItemData item, ref string __result)
{
    if (!Brivovel.Core.Compatibility.TooltipCompatibility.NorlazoPresentationEnabled()) return;
    CompactEquipmentCompareService.Append(item, ref __result);
}

/// <summary>Invalidate the expensive comparison cache whenever the authoritative inventory changes.</summary>
[HarmonyPatch(typeof(Player), nameof(Player.OnInventoryChanged))]
[HarmonyPostfix]
static void Player_OnInventoryChanged_Caches(Player __instance)
{
    // Inventory changes on remote players are ignored; only the local player's inventory drives
    // these caches.
    if (__instance != null && __instance == Player.m_localPlayer)
    {
        Equipment.AccessoryItemService.ReconcileLocalPlayerInventory(__instance);
        InterfacePerformanceCache.InvalidateComparisonCache(); ItemQualityIconPresenter.Invalidate();
        Brivovel.Features.Survival.GraveRecoveryService.Refresh(__instance);
    }
}

/// <summary>Mark recipes that became available this session when their own row is created.</summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.UpdatePieceList))]
[HarmonyPriority(Priority.Last)]
[HarmonyPostfix]
static void Hud_UpdatePieceList(Hud __instance, Player player) { InterfaceQoLService.MarkNewPieces(__instance, player); }

/// <summary>Capture newly inserted recipes.</summary>
[HarmonyPatch(typeof(Player), nameof(Player.AddKnownRecipe))]
private static class Player_AddKnownRecipe
{
    /// <summary>
    /// The prefix can inspect the private m_knownRecipes set before AddKnownRecipe modifies it and
    /// hands a flag to the postfix through __state, so the service can compare before and after.
    /// </summary>
    [HarmonyPrefix]
    static void Prefix(Player __instance, Recipe recipe, HashSet<string> ___m_knownRecipes, out bool __state)
    { InterfaceQoLService.BeforeKnownRecipe(__instance, recipe, ___m_knownRecipes, out __state); }

    [HarmonyPostfix]
    static void Postfix(Player __instance, Recipe recipe, bool __state)
    { InterfaceQoLService.AfterKnownRecipe(__instance, recipe, __state); }
}

/// <summary>Capture newly inserted construction/crafting-station recipes.</summary>
[HarmonyPatch(typeof(Player), nameof(Player.AddKnownPiece))]
private static class Player_AddKnownPiece
{
    [HarmonyPrefix]
    static void Prefix(Player __instance, Piece piece, HashSet<string> ___m_knownRecipes, out bool __state)
    { InterfaceQoLService.BeforeKnownPiece(__instance, piece, ___m_knownRecipes, out __state); }

    [HarmonyPostfix]
    static void Postfix(Player __instance, Piece piece, bool __state)
    { InterfaceQoLService.AfterKnownPiece(__instance, piece, __state); }
}

/// <summary>Skips unchanged recipe list rebuilds and marks new recipes in the displayed list.</summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList), new[] { typeof(List<Recipe>) })]
private static class InventoryGui_UpdateRecipeList
{
    // Runs first among prefixes. Returning false skips the rebuild when the service judges the
    // list unchanged, and __state remembers that decision.
    [HarmonyPriority(Priority.First)]
    static bool Prefix(InventoryGui __instance, List<Recipe> recipes, out bool __state)
    {
        __state = InterfacePerformanceCache.ShouldRunVanillaRecipeRebuild(__instance, recipes);
        return __state;
    }

    [HarmonyPriority(Priority.Last)]
    static void Postfix(InventoryGui __instance, bool __state, bool __runOriginal)
    {
        // When this prefix allowed a rebuild but another prefix cancelled it, __runOriginal is
        // false. The signature is then invalidated so the skipped rebuild is not treated as done.
        if (__state && !__runOriginal) InterfacePerformanceCache.InvalidateRecipeSignature();
        InterfaceQoLService.MarkNewRecipes(__instance);
    }

    // On an exception the signature is dropped and the exception is returned, so it still
    // propagates.
    [HarmonyFinalizer]
    static Exception Finalizer(Exception __exception)
    {
        if (__exception != null) InterfacePerformanceCache.InvalidateRecipeSignature();
        return __exception;
    }
}
}

/// <summary>Overlays a quality number on the native inventory icon. No inventory mutation.</summary>
[OptionalHarmonyPatch]
[HarmonyPatch]internal static class InventoryDisplayQualityPatch
{
    [HarmonyTargetMethod] static MethodBase TargetMethod()
    {
        MethodInfo[] methods = typeof(InventoryGrid).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // Picks the first UpdateInventory overload whose first parameter is an Inventory; null is
        // returned if none matches.
        for (int i=0;i<methods.Length;i++){ MethodInfo m=methods[i]; if(m==null||m.Name!=nameof(InventoryGrid.UpdateInventory)) continue; ParameterInfo[] p=m.GetParameters(); if(p.Length!=0&&p[0].ParameterType==typeof(Inventory))return m; }
        return null;
    }
    [HarmonyPostfix] static void Postfix(InventoryGrid __instance, Inventory __0) => ItemQualityIconPresenter.ApplyInventory(__instance,__0);
}

/// <summary>Quality numbers on hotbar slots; player hotbar only, no intent change.</summary>
[OptionalHarmonyPatch]
[HarmonyPatch]internal static class HotkeyDisplayQualityPatch
{
    [HarmonyTargetMethod] static MethodBase TargetMethod()
    {
        // HotkeyBar is resolved by name and handled as object, and the first method named
        // UpdateIcons is taken whatever its parameters.
        Type t=AccessTools.TypeByName("HotkeyBar"); if(t==null)return null;
        MethodInfo[] methods=t.GetMethods(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
        for(int i=0;i<methods.Length;i++){MethodInfo m=methods[i];if(m!=null&&m.Name=="UpdateIcons")return m;} return null;
    }
    [HarmonyPostfix] static void Postfix(object __instance) => ItemQualityIconPresenter.ApplyHotkey(__instance);
}
}
