/*
 * Postfix on Humanoid.GetCurrentBlocker that passes the returned blocking item by reference to
 * EquipmentCombatService.IncludeTwoHandedBlocker, which may replace it before the caller sees it.
 */
using HarmonyLib;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class EquipmentCombatPatches
    {
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetCurrentBlocker))]
        private static class CurrentBlocker_IncludeTwoHanders
        {
            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance, ref ItemDrop.ItemData __result)
            {
                EquipmentCombatService.IncludeTwoHandedBlocker(__instance, ref __result);
            }
        }
    }
}
