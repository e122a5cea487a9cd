/*
 * After vanilla Smoke.Awake, passes each instance to SmokeRuntimeService.ConfigureSmoke.
 */
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch(typeof(Smoke), "Awake")]
internal static class SmokeAwakeCollisionPatch
{
    [HarmonyPostfix]
    private static void Postfix(Smoke __instance) => SmokeRuntimeService.ConfigureSmoke(__instance);
}
