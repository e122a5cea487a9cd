/*
 * Harmony patches forward Minimap, Ship and Vagon lifecycle calls to MapPinService, pairing each
 * Awake registration with an OnDestroy unregistration.
 */
using HarmonyLib;

namespace Brivovel.Features.Interface;

/// <summary>
/// Hands the map's start, its pin updates and the ships and carts that come and go on to
/// MapPinService.
/// </summary>
[HarmonyPatch]
internal static class MapPinPatches
{
    [HarmonyPatch(typeof(Minimap), "Start")]
    [HarmonyPostfix]
    private static void MinimapStart(Minimap __instance) => MapPinService.OnMinimapStart(__instance);

    /// <summary>
    /// As a postfix, this hands the minimap to MapPinService only after the native UpdatePins body
    /// has run.
    /// </summary>
    [HarmonyPatch(typeof(Minimap), "UpdatePins")]
    [HarmonyPostfix]
    private static void MinimapUpdatePins(Minimap __instance) => MapPinService.ApplySearchAfterPins(__instance);

    [HarmonyPatch(typeof(Ship), "Awake")]
    [HarmonyPostfix]
    private static void ShipAwake(Ship __instance) => MapPinService.RegisterShip(__instance);

    /// <summary>
    /// A prefix runs before the native OnDestroy body, so the ship is unregistered while its
    /// component is still intact.
    /// </summary>
    [HarmonyPatch(typeof(Ship), "OnDestroy")]
    [HarmonyPrefix]
    private static void ShipDestroy(Ship __instance) => MapPinService.UnregisterShip(__instance);

    [HarmonyPatch(typeof(Vagon), "Awake")]
    [HarmonyPostfix]
    private static void CartAwake(Vagon __instance) => MapPinService.RegisterCart(__instance);

    /// <summary>
    /// Carts are unregistered before their native OnDestroy runs, in the same order as ships.
    /// </summary>
    [HarmonyPatch(typeof(Vagon), "OnDestroy")]
    [HarmonyPrefix]
    private static void CartDestroy(Vagon __instance) => MapPinService.UnregisterCart(__instance);
}
