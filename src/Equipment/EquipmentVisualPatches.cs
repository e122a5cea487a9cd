/*
 * Two Harmony postfixes pass VisEquipment updates to EquipmentVisualService: target bones are
 * restored after a chest item is set, and armor bones are repaired after each visual update.
 */
using Brivovel.Core.Diagnostics;
using Brivovel.Features.Combat;
using HarmonyLib;
using System;
using UnityEngine;

namespace Brivovel.Equipment
{
    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetChestEquipped), new Type[] { typeof(int) })]
    [HarmonyAfter("vapok.mods.adventurebackpacks", "com.jotunn.jotunn")]
    internal static class VisualFix
    {
        // Priority.Last places this postfix after other postfixes on SetChestEquipped, so
        // restoration sees their bone changes.
        [HarmonyPostfix, HarmonyPriority(Priority.Last)]
        private static void Postfix(VisEquipment __instance, int hash, bool __result)
        {
            EquipmentVisualService.RestoreTargetBones(__instance, hash, __result);
        }
    }

    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateEquipmentVisuals))]
    [HarmonyAfter("vapok.mods.adventurebackpacks", "com.jotunn.jotunn")]
    internal static class EquipmentSkinningSafetyPatch
    {
        [HarmonyPostfix]
        private static void Postfix(VisEquipment __instance)
        {
            EquipmentVisualService.RepairArmorBones(__instance);
        }
    }
}
