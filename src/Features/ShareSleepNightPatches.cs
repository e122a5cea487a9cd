/*
 * While a bed is being checked or vanilla anytime sleep is being processed, EnvMan.IsNight reports
 * true; otherwise the vanilla value stands.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepNightPatches
{
    [HarmonyPatch(typeof(EnvMan), "IsNight")]
    [HarmonyPostfix]
    private static void EnvMan_IsNight(ref bool __result)
    {
        if (ShareSleepBedInteractionPatches.ValidatingBed ||
            ShareSleepGameTickPatches.InsideVanillaAnytimeSleep)
            __result = true;
    }
}
