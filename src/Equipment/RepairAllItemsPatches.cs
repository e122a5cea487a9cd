/*
 * Replaces the inventory GUI's repair check with RepairService's version and, unless the
 * compatibility check reports presence, also replaces its single-item repair. When that
 * compatibility path applies, the native repair runs instead. The equipped belt's durability is
 * compared before and after, and BeltRuntimeService.OnRepair runs when it rose.
 */
using HarmonyLib;
using Brivovel.Core.Compatibility;
using Brivovel.Crafting;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class RepairAllItemsPatches
    {
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.CanRepair))]
        [HarmonyPrefix]
        static bool InventoryGui_CanRepair(ItemDrop.ItemData item, ref bool __result)
        {
            // RepairService sets __result and, through its return value, decides whether the
            // native CanRepair still runs.
            return RepairService.CanRepair(item, ref __result);
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.RepairOneItem))]
        [HarmonyPrefix]
        [HarmonyPriority(800)]
        static bool InventoryGui_RepairOneItem(out BeltRepairProbe __state)
        {
            __state = default;
            // On the compatibility path only a belt is probed and the native repair always runs;
            // __state stays default when no belt is equipped.
            if (PathOfValheimanCompatibility.IsPresent())
            {
                var localPlayer = Player.m_localPlayer;
                var belt = localPlayer != null ? localPlayer.m_utilityItem : null;
                if (belt != null && BeltRuntimeService.IsBelt(belt, out _))
                {
                    __state.Item = belt;
                    __state.Durability = belt.m_durability;
                }

                return true;
            }
            // The result of RepairAll decides the native call: false skips the native single-item
            // repair.
            return RepairService.RepairAll();
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.RepairOneItem))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        static void InventoryGui_RepairOneItem_Postfix(BeltRepairProbe __state)
        {
            var player = Player.m_localPlayer;
            // Fires only when the same belt is still equipped and its durability is higher than
            // before the repair.
            if (__state.Item != null && player != null && player.m_utilityItem == __state.Item
                && __state.Item.m_durability > __state.Durability)
                BeltRuntimeService.OnRepair(player);
        }

        private struct BeltRepairProbe
        {
            internal ItemDrop.ItemData Item;
            internal float Durability;
        }
    }
}
