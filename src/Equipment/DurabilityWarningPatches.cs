/*
 * Thin Harmony wrapper that patches the attack methods chosen by DurabilityWarningService and
 * forwards to that service's prefix and postfix. The prefix reads the attack's private m_character
 * and m_weapon fields, injected through Harmony's triple-underscore names, and captures a
 * WeaponState. Harmony passes that state to the postfix once the attack method returns.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Brivovel.Crafting;

namespace Brivovel.Equipment
{
    /// <summary>
    /// Single optimized detector for BoW's private melee use points and item parameters.
    /// </summary>
    [HarmonyPatch]
    internal static class DurabilityWarningPatches
    {
        [HarmonyPatch]
        private static class Attack_Durability_Patch
        {
            private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
            {
                return DurabilityWarningService.Attack_Durability_Patch.TargetMethods();
            }

            [HarmonyPrefix]
            static void Prefix(
                Humanoid ___m_character,
                ItemDrop.ItemData ___m_weapon,
                out DurabilityWarningService.WeaponState __state)
            {
                DurabilityWarningService.Attack_Durability_Patch.Prefix(___m_character, ___m_weapon, out __state);
            }

            [HarmonyPostfix]
            static void Postfix(DurabilityWarningService.WeaponState __state)
            {
                DurabilityWarningService.Attack_Durability_Patch.Postfix(__state);
            }
        }
    }
}
