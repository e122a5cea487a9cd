/*
 * Loosens inventory capacity checks during crafting so that crafted output which does not fit can
 * be handled by CraftingOverflowDeliveryService. UpdateRecipe, OnCraftPressed and DoCrafting each
 * open a scope in a first-priority prefix. Each closes it in a last-priority finalizer, which runs
 * even if the native method throws, and only when the prefix reports that it opened one. Inside
 * those scopes, the CanAddItem and GetEmptySlots postfixes may report room, the by-name AddItem
 * prefix may deliver output itself, and the ItemData AddItem postfix turns a failed add into
 * success when the service captures the item.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Crafting;

[HarmonyPatch]
internal static class CraftingOverflowPatches
{
    /// <summary>
    /// Checks crafted-output capacity continuously while costs stay locked non-interactive.
    /// The original Craft-button disabled result is captured separately when the button is pressed.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe), new[] { typeof(Player), typeof(float) })]
    private static class InventoryGui_UpdateRecipe_OverflowCapacity
    {
        // Priority 800 places this prefix ahead of lower-priority prefixes. __state records
        // whether this call opened the scope, so the finalizer ends only a scope it owns. The
        // false argument marks the continuous recipe update rather than a button press.
        [HarmonyPriority(800)]
        static void Prefix(Player player, out bool __state)
        {
            __state = CraftingOverflowDeliveryService.BeginCapacityScope(player, false);
        }

        // Priority 0 orders this finalizer after the others. Finalizers run even when UpdateRecipe
        // throws, so an opened scope is always ended.
        [HarmonyFinalizer, HarmonyPriority(0)]
        static void Finalizer(bool __state)
        {
            if (__state) CraftingOverflowDeliveryService.EndCapacityScope(false);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed))]
    private static class InventoryGui_OnCraftPressed_OverflowCapacity
    {
        [HarmonyPriority(800)]
        static void Prefix(out bool __state)
        {
            // OnCraftPressed has no player parameter, so the local player is used; true marks the
            // button-press scope.
            __state = CraftingOverflowDeliveryService.BeginCapacityScope(Player.m_localPlayer, true);
        }

        [HarmonyFinalizer, HarmonyPriority(0)]
        static void Finalizer(bool __state)
        {
            if (__state) CraftingOverflowDeliveryService.EndCapacityScope(true);
        }
    }

    // Manual-only recipes call DoCrafting directly without the craft button.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting), new[] { typeof(Player) })]
    [HarmonyAfter("brivovel.beldevio.BrivovelExtraSkills")]
    private static class InventoryGui_DoCrafting_OverflowDelivery
    {
        // Opening the craft scope here also covers direct DoCrafting calls that never pass through
        // OnCraftPressed. The class is ordered after the patches of the Harmony instance named in
        // the attribute.
        [HarmonyPriority(800)]
        static void Prefix(Player player, out bool __state)
        {
            __state = CraftingOverflowDeliveryService.BeginCraft(player);
        }

        [HarmonyFinalizer, HarmonyPriority(0)]
        static void Finalizer(bool __state)
        {
            // Flushing happens after DoCrafting and its postfixes have finished, and also when it
            // throws, but only if BeginCraft reported an opened craft.
            if (__state) CraftingOverflowDeliveryService.EndCraftAndFlush();
        }
    }

    [HarmonyPatch]
    private static class Inventory_AddItem_CraftOverflow_Data
    {
        /// <summary>
        /// Selects every AddItem overload declared on Inventory that returns ItemData and whose
        /// first parameter is a string.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (var method in AccessTools.GetDeclaredMethods(typeof(Inventory)))
            {
                if (method == null || method.Name != nameof(Inventory.AddItem) ||
                    method.ReturnType != typeof(ItemDrop.ItemData)) continue;
                var parameters = method.GetParameters();
                if (parameters.Length > 0 && parameters[0].ParameterType == typeof(string)) yield return method;
            }
        }

        [HarmonyPrefix]
        static bool Prefix(Inventory __instance, MethodBase __originalMethod, object[] __args,
            ref ItemDrop.ItemData __result)
        {
            // __originalMethod and __args let one prefix serve every matched overload. If the
            // service delivers, the native AddItem is skipped and its result becomes the service's
            // item; otherwise the native method runs unchanged.
            if (CraftingOverflowDeliveryService.TryDeliverCraftOutput(
                    __instance, __originalMethod, __args, out var overflow))
            {
                __result = overflow;
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// While refining a tiered item, make the native click-before-selection capacity test
    /// reserve the repaired output's worst-case distinct landing slots.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetEmptySlots))]
    private static class Inventory_GetEmptySlots_RefinementClick
    {
        [HarmonyPostfix]
        static void Postfix(Inventory __instance, ref int __result)
        {
            if (!CraftingOverflowDeliveryService.ShouldBypassRefinementSpace(__instance)) return;
            var recipe = InventoryGui.instance.m_craftRecipe;
            // The requirement count plus one is the floor: a craft recipe with 3 requirements
            // forces at least 4 empty slots. No recipe, or null resources, gives 1.
            var needed = recipe != null && recipe.m_resources != null ? recipe.m_resources.Length + 1 : 1;
            // Only raises the native count, never lowers it.
            if (__result < needed) __result = needed;
        }
    }

    [HarmonyPatch]
    private static class Inventory_CanAddItem_CraftCapacity
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            var methods = AccessTools.GetDeclaredMethods(typeof(Inventory));
            foreach (var method in methods)
            {
                // Matches every bool-returning CanAddItem overload, whatever its parameters, so
                // all of these capacity checks share one postfix.
                if (method != null && method.Name == nameof(Inventory.CanAddItem) &&
                    method.ReturnType == typeof(bool)) yield return method;
            }
        }

        [HarmonyPostfix]
        static void Postfix(Inventory __instance, ref bool __result)
        {
            // Only a false result is overridden, and only while the service reports a bypass for
            // this inventory; true results pass through.
            if (!__result && CraftingOverflowDeliveryService.ShouldBypassCapacity(__instance))
                __result = true;
        }
    }

    [HarmonyPatch]
    private static class Inventory_AddItem_CraftOverflow
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            var methods = AccessTools.GetDeclaredMethods(typeof(Inventory));
            foreach (var method in methods)
            {
                if (method == null || method.Name != nameof(Inventory.AddItem) ||
                    method.ReturnType != typeof(bool)) continue;
                var parameters = method.GetParameters();
                // Keeps only AddItem(ItemData) and AddItem(ItemData, Vector2i) returning bool, so
                // __0 is the item in both.
                if (parameters.Length == 0 || parameters[0].ParameterType != typeof(ItemDrop.ItemData) ||
                    parameters.Length > 2 ||
                    (parameters.Length == 2 && parameters[1].ParameterType != typeof(Vector2i))) continue;
                yield return method;
            }
        }

        /// <summary>
        /// Priority 0 lets higher-priority postfixes see the native failure first. A failed add is
        /// then reported as success when the service captures the item.
        /// </summary>
        [HarmonyPriority(0)]
        static void Postfix(Inventory __instance, ItemDrop.ItemData __0, ref bool __result)
        {
            if (__result) return;
            if (CraftingOverflowDeliveryService.CaptureFailedAdd(__instance, __0)) __result = true;
        }
    }
}
