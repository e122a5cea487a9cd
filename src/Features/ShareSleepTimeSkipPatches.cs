/*
 * Once vanilla EnvMan.SkipToMorning returns, passes the EnvMan to ShareSleepService.RetargetSkip.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepTimeSkipPatches
{
    [HarmonyPatch(typeof(EnvMan), "SkipToMorning")]
    [HarmonyPostfix]
    private static void EnvMan_SkipToMorning(EnvMan __instance) =>
        ShareSleepService.RetargetSkip(__instance);
}
