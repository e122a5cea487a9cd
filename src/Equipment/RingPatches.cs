/*
 * Harmony hooks forward equip checks, equip toggles, hotbar use, item removal, death and drops to
 * RingRuntimeService hand-slot handlers. The bool-returning prefixes pass the service's answer
 * straight through, so the service can skip the game's method and supply __result. The void
 * patches let the service observe or adjust state around the original without stopping it.
 */
using Brivovel.Features.QualityOfLife;
using HarmonyLib;
using System;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class RingPatches
    {
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.IsEquipable))]
        [HarmonyPostfix]
        private static void ItemData_IsEquipable(ItemDrop.ItemData __instance, ref bool __result)
        {
            RingRuntimeService.ItemData_IsEquipable_Hands_Patch.Postfix(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.IsItemEquiped))]
        [HarmonyPostfix]
        private static void Humanoid_IsItemEquiped(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
        {
            RingRuntimeService.Humanoid_IsItemEquiped_Hands_Patch.Postfix(__instance, item, ref __result);
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipAllItems))]
        [HarmonyPostfix]
        private static void Humanoid_UnequipAllItems(Humanoid __instance)
        {
            RingRuntimeService.Humanoid_UnequipAllItems_Hands_Patch.Postfix(__instance);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ToggleEquipped))]
        [HarmonyPrefix]
        private static bool Player_ToggleEquipped(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            return RingRuntimeService.Player_ToggleEquipped_Hands_Patch.Prefix(__instance, item, ref __result);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
        [HarmonyPrefix]
        private static bool Player_UseHotbarItem(Player __instance, int index)
        {
            return RingRuntimeService.Player_UseHotbarItem_Hands_Patch.Prefix(__instance, index);
        }

        /// <summary>
        /// Only the RemoveItem(ItemData, int) overload is patched.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), new Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
        [HarmonyPrefix]
        private static void Inventory_RemoveItem(Inventory __instance, ItemDrop.ItemData item, int amount)
        {
            RingRuntimeService.Inventory_RemoveItem_Hands_Patch.Prefix(__instance, item, amount);
        }

        /// <summary>
        /// Registered as a prefix although it calls the service's Postfix, so hand clearing happens
        /// before the game's death handling.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
        [HarmonyPrefix]
        private static void Player_OnDeath(Player __instance)
        {
            RingRuntimeService.Player_OnDeath_ClearHands_Patch.Postfix(__instance);
        }

        /// <summary>
        /// Brackets DropItem with the NorlazoMicDropRuntime scope; Begin's result travels in
        /// __state to the finalizer.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropItem), new Type[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(int) })]
        private static class Humanoid_DropItem
        {
            [HarmonyPrefix]
            private static void Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item, int amount, out bool __state)
            {
                __state = NorlazoMicDropRuntime.Begin(__instance, inventory, item);
                RingRuntimeService.Humanoid_DropItem_Hands_Patch.Prefix(__instance, inventory, item, amount);
            }

            // The scope ends as successful only when no exception was thrown and DropItem returned
            // true; the exception is returned unchanged so it still propagates.
            [HarmonyFinalizer]
            private static Exception Finalizer(Exception __exception, bool __state, bool __result)
            {
                NorlazoMicDropRuntime.End(__state, __exception == null && __result);
                return __exception;
            }
        }
    }
}
