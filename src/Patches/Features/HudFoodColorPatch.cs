/*
 * Recolours the HUD food slots after Hud.UpdateFood runs, so the service's colours are applied on
 * top of what the game has just set.
 */
using System.Reflection;
using Brivovel.Core;
using Brivovel.Features.Interface;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class HudFoodColorPatch
    {
        [HarmonyTargetMethod]
        private static MethodBase TargetMethod()
        { return AccessTools.Method(typeof(Hud), "UpdateFood"); }

        [HarmonyPostfix]
        private static void Postfix(Hud __instance)
        { InterfaceQoLService.ApplyFoodSlotColors(__instance); }
    }
}
