/*
 * Routes the armor and damage hooks on Character, Player and HitData.DamageTypes into
 * ArmorRuntimeService, and adds trinket damage modifiers from AccessoryItemService. Each prefix
 * returns the service's bool, so the service decides whether the game's original method runs at
 * all.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class ArmorPatches
    {
        [HarmonyPatch(typeof(Character), nameof(Character.GetDamageModifiers))]
        [HarmonyPostfix]
        private static void Character_GetDamageModifiers(Character __instance, global::WeakSpot weakspot, ref HitData.DamageModifiers __result)
        {
            // Weighted resistances are applied first, so the trinket modifiers see the
            // already-adjusted __result.
            ArmorRuntimeService.WeightedResistancePatch.GetDamageModifiers_Postfix(__instance, weakspot, ref __result);
            AccessoryItemService.ApplyTrinketDamageModifiers(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetBodyArmor))]
        [HarmonyPrefix]
        private static bool Player_GetBodyArmor(Player __instance, ref float __result)
        {
            // When the service returns false, Harmony skips the game's body armor calculation and
            // the caller gets whatever the service wrote to __result.
            return ArmorRuntimeService.BodyArmorPatch.Prefix(__instance, ref __result);
        }

        /// <summary>
        /// The explicit Type array selects the ApplyArmor overload that takes (float dmg, float
        /// ac).
        /// </summary>
        [HarmonyPatch(typeof(HitData.DamageTypes), nameof(HitData.DamageTypes.ApplyArmor), new Type[] { typeof(float), typeof(float) })]
        [HarmonyPrefix]
        private static bool DamageTypes_ApplyArmor(ref float __result, float dmg, float ac)
        {
            return ArmorRuntimeService.DamageTypesPatch.ApplyArmor_Prefix(ref __result, dmg, ac);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.DamageArmorDurability))]
        private static class Player_DamageArmorDurability
        {
            /// <summary>
            /// The prefix fills __state, and Harmony hands that same value to the postfix in this
            /// nested class for the same call. This carries the warning state across the original
            /// method.
            /// </summary>
            [HarmonyPrefix]
            private static bool Prefix(Player __instance, HitData hit, out ArmorRuntimeService.Player_DamageArmorDurability_Patch.ArmorWarningState __state)
            {
                return ArmorRuntimeService.Player_DamageArmorDurability_Patch.Prefix(__instance, hit, out __state);
            }

            [HarmonyPostfix]
            private static void Postfix(Player __instance, ArmorRuntimeService.Player_DamageArmorDurability_Patch.ArmorWarningState __state)
            {
                ArmorRuntimeService.Player_DamageArmorDurability_Patch.Postfix(__instance, __state);
            }
        }
    }
}
