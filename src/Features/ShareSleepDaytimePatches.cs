/*
 * While a bed is being checked or vanilla anytime sleep is being processed, EnvMan.IsAfternoon
 * reports true; otherwise the vanilla value stands.
 */
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepDaytimePatches
{
    [HarmonyPatch(typeof(EnvMan), "IsAfternoon")]
    [HarmonyPostfix]
    private static void EnvMan_IsAfternoon(ref bool __result)
    {
        if (ShareSleepBedInteractionPatches.ValidatingBed ||
            ShareSleepGameTickPatches.InsideVanillaAnytimeSleep)
            __result = true;
    }
}
