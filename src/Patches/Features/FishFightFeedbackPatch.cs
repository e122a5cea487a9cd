/*
 * Hands each fish escape to the fishing feature service through a postfix on Fish.Escape. The
 * target is looked up by name with AccessTools, so it may be non-public.
 */
using Brivovel.Core;
using Brivovel.Features.FishingThrowing;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class FishFightFeedbackPatch
    {
        [HarmonyTargetMethod]
        private static System.Reflection.MethodBase TargetMethod()
        { return AccessTools.Method(typeof(Fish), "Escape"); }

        [HarmonyPostfix]
        private static void Postfix(Fish __instance)
        { FishingFeatureService.OnFishEscape(__instance); }
    }
}
