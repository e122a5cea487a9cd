/*
 * Runs the farming plant-spacing placement warning after Player.UpdatePlacementGhost, so the
 * warning acts on the ghost the game has just updated.
 */
using System.Reflection;
using Brivovel.Core;
using Brivovel.Features.Farming;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class PlantPlacementSpacingPatch
    {
        [HarmonyTargetMethod]
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Player), "UpdatePlacementGhost");
        }

        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            FarmingPresentationService.ApplyPlantSpacingPlacementWarning(__instance);
        }
    }
}
