/*
 * While a bed is being checked or vanilla anytime sleep is being processed, EnvMan.IsDaylight
 * reports false; otherwise the vanilla value stands.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepDaylightPatches
{
    [HarmonyPatch(typeof(EnvMan), "IsDaylight")]
    [HarmonyPostfix]
    private static void EnvMan_IsDaylight(ref bool __result)
    {
        if (ShareSleepBedInteractionPatches.ValidatingBed ||
            ShareSleepGameTickPatches.InsideVanillaAnytimeSleep)
            __result = false;
    }
}
