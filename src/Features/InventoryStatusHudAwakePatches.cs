using HarmonyLib;
using Brivovel.Core;
using Brivovel.Features.Interface;

namespace Brivovel.Features
{
    [HarmonyPatch, OptionalHarmonyPatch]
    internal static class InventoryStatusHudAwakePatches
    {
        /// <summary>
        /// As a postfix, this attaches only after the Hud's own Awake has finished.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        private static void Hud_Awake(Hud __instance)
        { InventoryStatusHudService.Attach(__instance); }
    }
}
