/*
 * While a bed is being checked or vanilla anytime sleep is being processed, EnvMan.IsDay reports
 * false; otherwise the vanilla value stands.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepDayPatches
{
    [HarmonyPatch(typeof(EnvMan), "IsDay")]
    [HarmonyPostfix]
    private static void EnvMan_IsDay(ref bool __result)
    {
        if (ShareSleepBedInteractionPatches.ValidatingBed ||
            ShareSleepGameTickPatches.InsideVanillaAnytimeSleep)
            __result = false;
    }
}
