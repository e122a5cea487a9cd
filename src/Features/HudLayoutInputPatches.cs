using HarmonyLib;
using Brivovel.Core;
using Brivovel.Features.Interface;

namespace Brivovel.Features
{
    /// <summary>Suppresses native player and camera input while the HUD layout editor is open.</summary>
    [HarmonyPatch, OptionalHarmonyPatch]
    internal static class HudLayoutInputPatches
    {
        /// <summary>
        /// Only the local player's input is blocked. Input results for other players stay as the
        /// game computed them.
        /// </summary>
        [HarmonyPatch(typeof(Player), "TakeInput")]
        [HarmonyPostfix]
        private static void PlayerTakeInput(Player __instance, ref bool __result)
        { if (__instance == Player.m_localPlayer && HudLayoutEditorService.IsOpen) __result = false; }

        [HarmonyPatch(typeof(PlayerController), "TakeInput")]
        [HarmonyPostfix]
        private static void ControllerTakeInput(ref bool __result)
        { if (HudLayoutEditorService.IsOpen) __result = false; }

        /// <summary>
        /// Returning false skips the camera update for the frame, which holds the camera still
        /// while the editor is open.
        /// </summary>
        [HarmonyPatch(typeof(GameCamera), "UpdateCamera", new[] { typeof(float) })]
        [HarmonyPrefix]
        private static bool CameraUpdate()
        { return !HudLayoutEditorService.IsOpen; }
    }
}
