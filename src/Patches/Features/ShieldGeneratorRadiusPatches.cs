/*
 * Connects the shield generator radius service to each generator. The RPC is registered in Start,
 * the radius is applied before every UpdateShield, and radius details are added to the hover text
 * of the generator and of a Switch under it. Local input is handled after each player hover
 * update.
 */
using Brivovel.Core;
using Brivovel.Features.Building;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class ShieldGeneratorRadiusPatches
    {
        [HarmonyPatch(typeof(ShieldGenerator), "Start")]
        [HarmonyPostfix]
        private static void StartPostfix(ShieldGenerator __instance)
        {
            ShieldGeneratorRadiusService.RegisterRpc(__instance);
        }

        [HarmonyPatch(typeof(ShieldGenerator), "UpdateShield")]
        [HarmonyPrefix]
        private static void UpdateShieldPrefix(ShieldGenerator __instance)
        {
            // Running as a prefix means the service's radius is applied before the original
            // UpdateShield body runs.
            ShieldGeneratorRadiusService.ApplyRadius(__instance);
        }

        [HarmonyPatch(typeof(ShieldGenerator), "GetHoverText")]
        [HarmonyPostfix]
        private static void GeneratorHoverPostfix(ShieldGenerator __instance, ref string __result)
        {
            ShieldGeneratorRadiusService.AppendHover(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Switch), "GetHoverText")]
        [HarmonyPostfix]
        private static void FuelSwitchHoverPostfix(Switch __instance, ref string __result)
        {
            // GetComponentInParent searches the switch and its parents. A switch with no generator
            // above it yields null, which is passed to AppendHover unchanged.
            ShieldGenerator generator = __instance.GetComponentInParent<ShieldGenerator>();
            ShieldGeneratorRadiusService.AppendHover(generator, ref __result);
        }

        [HarmonyPatch(typeof(Player), "UpdateHover")]
        [HarmonyPostfix]
        private static void UpdateHoverPostfix(Player __instance)
        {
            ShieldGeneratorRadiusService.HandleLocalInput(__instance);
        }
    }
}
