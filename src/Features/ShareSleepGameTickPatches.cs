/*
 * Brackets vanilla Game.UpdateSleeping with a thread-local flag that the EnvMan postfixes read to
 * report night. ShareSleepService decides whether vanilla runs at all.
 */
using System;
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

// Adjacent prefix and finalizer set/reset one thread-local around vanilla UpdateSleeping.
[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepGameTickPatches
{
    [ThreadStatic] private static bool _insideVanillaAnytimeSleep;

    internal static bool InsideVanillaAnytimeSleep => _insideVanillaAnytimeSleep;

    [HarmonyPatch(typeof(Game), "UpdateSleeping")]
    [HarmonyPrefix]
    private static bool Game_UpdateSleeping(Game __instance)
    {
        // The flag is set only when Anytime is on and either voting is off or the session is solo.
        // For example, Anytime on and Voting on in a session that isn't solo gives false.
        _insideVanillaAnytimeSleep = ShareSleepConfig.Anytime &&
                                     (!ShareSleepConfig.Voting || ShareSleepService.IsSoloSession);
        // A false return skips vanilla UpdateSleeping for this tick.
        return ShareSleepService.ProcessGameSleep(__instance);
    }

    [HarmonyPatch(typeof(Game), "UpdateSleeping")]
    [HarmonyFinalizer]
    private static Exception Game_UpdateSleeping_End(Exception __exception)
    {
        // This runs even when the prefix skipped vanilla or vanilla threw, so the flag is cleared
        // for the next tick.
        _insideVanillaAnytimeSleep = false;
        return __exception;
    }
}
