/*
 * Lets CombatComboService adjust the stamina and eitr costs an Attack reports. Postfixes on the
 * parameterless GetAttackStamina and GetAttackEitr pass their computed results to the service by
 * reference.
 */
using Brivovel.Features.Combat;
using HarmonyLib;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class CombatComboPatches
    {
        /// <summary>
        /// The empty Type array selects the overload that takes no parameters.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "GetAttackStamina", new global::System.Type[0])]
        [HarmonyPostfix]
        private static void Attack_GetAttackStamina(Attack __instance, ref float __result)
        {
            CombatComboService.ModifyAttackStamina(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Attack), "GetAttackEitr", new global::System.Type[0])]
        [HarmonyPostfix]
        private static void Attack_GetAttackEitr(Attack __instance, ref float __result)
        {
            CombatComboService.ModifyAttackEitr(__instance, ref __result);
        }
    }
}
