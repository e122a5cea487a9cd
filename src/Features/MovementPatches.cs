using HarmonyLib;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class MovementPatches
    {
        [HarmonyPatch(typeof(Player), "GetJogSpeedFactor")]
        [HarmonyPostfix]
        private static void Player_GetJogSpeedFactor(Player __instance, ref float __result)
        {
            // Both services adjust the same factor in turn, so the surface adjustment applies to
            // the value already changed by equipment.
            Brivovel.Equipment.EquipmentCombatService.ApplyJogSpeed(__instance, ref __result);
            SurfaceTravelService.ApplyJogSpeed(__instance, ref __result);
        }
    }
}
