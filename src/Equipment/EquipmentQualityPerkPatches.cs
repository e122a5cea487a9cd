/*
 * Postfixes on seven Player equipment stamina modifier getters and on the eitr regen getter. Each
 * one lets EquipmentQualityPerkService add to the game's computed value by reference. The stamina
 * postfixes share one service method and differ only in the lowercase action key they pass:
 * attack, block, dodge, run, sneak, jump or swim. Eitr regen goes through its own service method
 * instead.
 */
using HarmonyLib;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class EquipmentQualityPerkPatches
    {
        /// <summary>
        /// The service receives the __result the game's getter already returned, so its bonus lands
        /// on top of that value rather than replacing it.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentAttackStaminaModifier))]
        [HarmonyPostfix]
        private static void Attack(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "attack", ref __result); }

        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentBlockStaminaModifier))]
        [HarmonyPostfix]
        private static void Block(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "block", ref __result); }

        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentDodgeStaminaModifier))]
        [HarmonyPostfix]
        private static void Dodge(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "dodge", ref __result); }

        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentRunStaminaModifier))]
        [HarmonyPostfix]
        private static void Run(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "run", ref __result); }

        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentSneakStaminaModifier))]
        [HarmonyPostfix]
        private static void Sneak(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "sneak", ref __result); }

        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentJumpStaminaModifier))]
        [HarmonyPostfix]
        private static void Jump(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "jump", ref __result); }

        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentSwimStaminaModifier))]
        [HarmonyPostfix]
        private static void Swim(Player __instance, ref float __result) { EquipmentQualityPerkService.AddStaminaModifierBonus(__instance, "swim", ref __result); }

        /// <summary>
        /// Player.GetEquipmentEitrRegenModifier is also postfixed in AccessoryPatches, so the
        /// trinket adjustment and this bonus both modify the same __result.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentEitrRegenModifier))]
        [HarmonyPostfix]
        private static void Eitr(Player __instance, ref float __result) { EquipmentQualityPerkService.AddEitrRegenBonus(__instance, ref __result); }
    }
}
