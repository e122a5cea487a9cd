using HarmonyLib;
using Brivovel.Core;
using Brivovel.Features.Interface;

namespace Brivovel.Features
{
    [HarmonyPatch, OptionalHarmonyPatch]
    internal static class InventoryStatusHudDestroyPatches
    {
        /// <summary>
        /// As a prefix, this detaches before the Hud's OnDestroy runs.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "OnDestroy")]
        [HarmonyPrefix]
        private static void Hud_OnDestroy(Hud __instance)
        { InventoryStatusHudService.Detach(__instance); }
    }
}
