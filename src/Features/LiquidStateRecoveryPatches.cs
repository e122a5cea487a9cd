using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class LiquidStateRecoveryPatches
    {
        [HarmonyPatch(typeof(Character), "SetLiquidLevel")]
        [HarmonyPrefix]
        private static void Character_SetLiquidLevel(ref float level, Component liquidObj)
        { LiquidStateRecoveryService.SanitizeLiquidLevel(ref level, liquidObj); }

        [HarmonyPatch(typeof(Player), "TeleportTo")]
        [HarmonyPostfix]
        private static void Player_TeleportTo(Player __instance, bool __result)
        { LiquidStateRecoveryService.AfterTeleport(__instance, __result); }
    }
}
