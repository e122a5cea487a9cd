/*
 * Makes a custom build piece placeable in deep snow by allowing it there and not requiring it;
 * null prefabs and prefabs without a Piece are ignored.
 */
using UnityEngine;

namespace Brivovel.Core.Compatibility
{
    internal static class DeepNorthPieceCompat
    {
        public static void PrepareCustomBuildPiece(GameObject prefab)
        {
            if (prefab == null) return;
            var piece = prefab.GetComponent<Piece>();
            if (piece == null) return;

            piece.m_allowedInDeepSnow = true;
            piece.m_requireDeepSnow = false;
        }
    }
}
