/*
 * Before each Character.Damage, passes the target and hit to ShareSleepService.NoteCombatHit;
 * vanilla damage always still runs.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepCombatPatches
{
    [HarmonyPatch(typeof(Character), "Damage")]
    [HarmonyPrefix]
    private static void Character_Damage_Threat(Character __instance, HitData hit) =>
        ShareSleepService.NoteCombatHit(__instance, hit);
}
