/*
 * Routes trader and character events into DvergerBetrayal through Harmony patches. Trader Interact
 * and UseItem are gated by CanTraderInteract, and damage and death feed kill credit, which
 * destruction then cleans up. Enemy checks and monster AI updates apply the betrayal hostility.
 */
using HarmonyLib;
using UnityEngine;
using System;
using BepInEx;

namespace Brivovel.NPC;

#region Trader block

[HarmonyPatch(typeof(Trader), "Interact")]
internal static class Trader_Interact_BetrayerBlock {
    /// <summary>
    /// Returning false from a Harmony prefix skips the original method, so a refused interaction
    /// never reaches the trader.
    /// </summary>
    private static bool Prefix(Trader __instance, Humanoid character) {
        return DvergerBetrayal.CanTraderInteract(__instance, character);
    }
}

[HarmonyPatch(typeof(Trader), "UseItem")]
internal static class Trader_UseItem_BetrayerBlock {
    private static bool Prefix(Trader __instance, Humanoid user) {
        return DvergerBetrayal.CanTraderInteract(__instance, user);
    }
}

#endregion

#region Credit killer

[HarmonyPatch(typeof(Character), "Damage")]
internal static class Character_Damage_DvergerBetrayalCredit {
    /// <summary>
    /// Runs before the original Damage, so the hit is seen before it is applied.
    /// </summary>
    private static void Prefix(Character __instance, HitData hit) {
        DvergerBetrayal.OnCharacterDamage(__instance, hit);
    }
}

[HarmonyPatch(typeof(Character), "OnDeath")]
internal static class Character_OnDeath_DvergerBetrayal {
    private static void Prefix(Character __instance) {
        DvergerBetrayal.OnCharacterDeath(__instance);
    }
}

[HarmonyPatch(typeof(Character), "OnDestroy")]
internal static class Character_OnDestroy_DvergerBetrayalCreditCleanup {
    private static void Postfix(Character __instance) {
        DvergerBetrayal.OnCharacterDestroy(__instance);
    }
}

#endregion

#region Wrogość

[HarmonyPatch(typeof(BaseAI), "IsEnemy", new Type[] { typeof(Character), typeof(Character) })]
internal static class BaseAI_IsEnemy_DvergerBetrayal {
    // Runs after the original, so the override can replace whatever IsEnemy computed.
    private static void Postfix(Character a, Character b, ref bool __result) {
        DvergerBetrayal.ApplyEnemyOverride(a, b, ref __result);
    }
}

#endregion

#region Aggro Dvergera

[HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
internal static class MonsterAI_UpdateAI_DvergerAggro {
    private static void Postfix(MonsterAI __instance) {
        DvergerBetrayal.UpdateAggro(__instance);
    }
}

#endregion
