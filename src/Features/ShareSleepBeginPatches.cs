/*
 * Lets vanilla Game.SleepStart run only when ShareSleepService.ShouldMakePlayerSleep returns true.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepBeginPatches
{
    [HarmonyPatch(typeof(Game), "SleepStart")]
    [HarmonyPrefix]
    private static bool Game_SleepStart() => ShareSleepService.ShouldMakePlayerSleep();
}
