/*
 * Hooks FejdStartup.Start so that Harmony compatibility is reported before Start runs and
 * FejdStartupMaterialFixService.RunOnce applies the material fix after it finishes.
 */
using HarmonyLib;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core
{
    [HarmonyPatch(typeof(FejdStartup), "Start")]
    internal static class FejdStartupStartPatch
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            FejdStartupMaterialFixService.ReportHarmonyCompatibilityOnce();
        }

        [HarmonyPostfix]
        private static void Postfix()
        {
            FejdStartupMaterialFixService.RunOnce();
        }
    }
}
