/*
 * Tells the station tutorial which piece prefab the local player has just placed. Other players,
 * failed placements and null pieces are ignored.
 */
using Brivovel.Features;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch(typeof(Player), "TryPlacePiece", typeof(Piece))]
    internal static class StationTutorialPlacePiecePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, Piece __0, bool __result)
        {
            if (__instance == null || __instance != Player.m_localPlayer || __result != true || __0 == null) return;
            string prefabName = Utils.GetPrefabName(__0.gameObject);
            if (!string.IsNullOrEmpty(prefabName)) StationTutorialService.OnLocalPiecePlaced(prefabName);
        }
    }
}
