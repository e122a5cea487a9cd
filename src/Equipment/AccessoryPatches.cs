/*
 * Harmony postfixes that pass two game results to AccessoryItemService: the player's equipment
 * eitr regen modifier, adjusted by reference, and each Demister right after it is enabled.
 */
using HarmonyLib;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
	internal static class AccessoryPatches
	{
		[HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentEitrRegenModifier))]
		[HarmonyPostfix]
		private static void Player_GetEquipmentEitrRegenModifier(Player __instance, ref float __result)
		{
            AccessoryItemService.ApplyTrinketEitrRegen(__instance, ref __result);
		}

        [HarmonyPatch(typeof(Demister), "OnEnable")]
        [HarmonyPostfix]
        private static void Demister_OnEnable(Demister __instance)
        {
            AccessoryItemService.ApplyWisplightRange(__instance);
        }

    }
}
