/*
 * Postfixes on base food health, equipment status-effect updates, the health regen multiplier and
 * total food values hand the game's results to EquipmentStatusService, which adjusts them in
 * place. Two of the targets are resolved through TargetMethod by name and a by-ref float
 * signature: ModifyHealthRegen with one float and GetTotalFoodValue with three.
 */
using HarmonyLib;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class StatusPatches
    {
        [HarmonyPatch(typeof(Player), nameof(Player.GetBaseFoodHP))]
        [HarmonyPostfix]
        private static void Player_GetBaseFoodHP(Player __instance, ref float __result)
        {
            EquipmentStatusService.ApplyBaseFoodHealth(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UpdateEquipmentStatusEffects))]
        [HarmonyPostfix]
        private static void Humanoid_UpdateEquipmentStatusEffects(Humanoid __instance)
        {
            EquipmentStatusService.UpdateHandsStatusEffects(__instance);
        }

        [HarmonyPatch]
        private static class HPRegenPatch
        {
            private static System.Reflection.MethodBase TargetMethod()
            {
                // MakeByRefType matches both ref and out float parameters; the postfix parameter
                // name regenMultiplier must match the original's name for Harmony to bind it.
                return AccessTools.Method(typeof(SEMan), "ModifyHealthRegen",
                    new System.Type[] { typeof(float).MakeByRefType() });
            }

            [HarmonyPostfix]
            private static void Postfix(SEMan __instance, ref float regenMultiplier)
            {
                EquipmentStatusService.ApplyHealthRegen(__instance, ref regenMultiplier);
            }
        }

        [HarmonyPatch]
        private static class TotalFoodValuePatch
        {
            private static System.Reflection.MethodBase TargetMethod()
            {
                // The postfix names hp, stamina and eitr must match the target's parameter names,
                // because Harmony binds arguments by name.
                System.Type vf = typeof(float).MakeByRefType();
                return AccessTools.Method(typeof(Player), "GetTotalFoodValue",
                    new System.Type[] { vf, vf, vf });
            }

            [HarmonyPostfix]
            private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                EquipmentStatusService.ApplyFoodStats(__instance, ref hp, ref stamina, ref eitr);
            }
        }
    }
}
