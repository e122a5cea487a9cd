/*
 * Hands the cold, status-effect and bed-wetness checks to WetColdRuntimeService.
 */
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
internal static class WetColdRegenPatches
{
    [HarmonyPatch(typeof(EnvMan), "IsCold")]
    [HarmonyPostfix]
    private static void EnvMan_IsCold(ref bool __result) => WetColdRuntimeService.AdjustColdForTorch(ref __result);

    /// <summary>
    /// A false result from ShouldAddStatusEffect skips the vanilla AddStatusEffect for that name
    /// hash.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short))]
    [HarmonyPrefix]
    private static bool SEMan_AddStatusEffect(SEMan __instance, int nameHash) =>
        WetColdRuntimeService.ShouldAddStatusEffect(__instance, nameHash);

    /// <summary>
    /// The service sets __result, and its return value decides whether vanilla CheckWet still runs.
    /// </summary>
    [HarmonyPatch(typeof(Bed), "CheckWet")]
    [HarmonyPrefix]
    private static bool Bed_CheckWet(Player human, ref bool __result) =>
        WetColdRuntimeService.CheckBedWet(human, ref __result);
}
