/*
 * Manages the single active alchemy lab session and adapts the lab build piece prefab.
 * PreparePrefab is reached from PrepareBuildPieces or ApplySingle; it renames the piece, ensures a
 * BrivovelAlchemyLab component, hides the area marker and removes the CraftingStation. Open stores
 * the lab and the local player, shows the inventory and opens AlchemyLabUiController. Close clears
 * the stored lab and player even when the controller throws.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Alchemy
{
 internal static class AlchemyLabService
 {
  internal const string AlchemyLabPrefab = "piece_alchemylab_bal";
  internal static BrivovelAlchemyLab ActiveLab { get; private set; }
  internal static Player ActivePlayer { get; private set; }
  internal static bool IsOpen => ActiveLab != null && ActivePlayer != null && AlchemyLabUiController.Active;
  /// <summary>
  /// Unlike IsOpen, this is also true when the UI controller is active with no stored lab or
  /// player, or when both are stored while the UI is inactive.
  /// </summary>
  internal static bool HasSession => (ActiveLab != null && ActivePlayer != null) || AlchemyLabUiController.Active;

  internal static void PrepareBuildPieces(IEnumerable<GameObject> buildPieces)
  {
   if (buildPieces == null) return;
   foreach (GameObject prefab in buildPieces) PreparePrefab(prefab);
  }

  internal static void ApplySingle(PrefabEditContext context)
  {
   if (context == null || context.Prefab == null) return;
   if (!string.Equals(context.Name, AlchemyLabPrefab, StringComparison.Ordinal)) return;
   PreparePrefab(context.Prefab);
  }

  internal static bool Open(BrivovelAlchemyLab lab, Player player)
  {
   if (lab == null || player == null || player != Player.m_localPlayer || InventoryGui.instance == null) return false;
   try
   {
    // Clears the player's crafting station before the lab takes over the inventory view.
    player.SetCraftingStation(null);
    ActiveLab = lab;
    ActivePlayer = player;
    InventoryGui.instance.Show(null, 1);
    AlchemyLabUiController.Open(InventoryGui.instance, player);
    // If the controller did not become active, Close drops the stored lab and player so that no
    // session is left half open.
    if (!AlchemyLabUiController.Active) { Close(); return false; }
    return true;
   }
   catch(Exception e)
   {
    ModLog.ErrorOnce("alchemy-lab-open-failed", "[Alchemy] Could not open lab; regular inventory remains available: " + e);
    Close();
    return false;
   }
  }

  internal static bool IsUsable()
  {
   if (ActiveLab == null || ActivePlayer == null || ActivePlayer.IsDead() || ActivePlayer.IsTeleporting()) return false;
   Vector3 delta = ActiveLab.transform.position - ActivePlayer.transform.position;
   // The range has a floor of 0.1 and is compared squared, which avoids a square root. For
   // example, a use distance of 2 allows a squared offset of up to 4, and a distance of 0 still
   // allows 0.01.
   float range = Mathf.Max(0.1f, ActiveLab.m_useDistance);
   return delta.sqrMagnitude <= range * range;
  }

  internal static void Close()
  {
   try { AlchemyLabUiController.Close(); }
   catch(Exception e) { ModLog.ErrorOnce("alchemy-lab-close-failed", "[Alchemy] Error while closing lab UI: " + e); }
   finally { ActiveLab = null; ActivePlayer = null; }
  }

  internal static void Reset()
  {
   Close();
   AlchemyLabUiController.Reset();
  }

  private static void PreparePrefab(GameObject prefab)
  {
   if (prefab == null || !string.Equals(prefab.name, AlchemyLabPrefab, StringComparison.Ordinal)) return;
   CraftingStation station = prefab.GetComponent<CraftingStation>();
   Piece piece = prefab.GetComponent<Piece>();
   if (piece != null)
   {
    piece.m_name = "$tag_piece_alchemylab_bal";
    piece.m_description = "$tag_piece_alchemylab_bal_description";
   }
   BrivovelAlchemyLab lab = prefab.GetComponent<BrivovelAlchemyLab>();
   if (lab == null) lab = prefab.AddComponent<BrivovelAlchemyLab>();
   lab.m_name = "$tag_piece_alchemylab_bal";
   Transform area = prefab.transform.Find("AreaMarker");
   if (area != null) area.gameObject.SetActive(false);
   if (station != null) UnityEngine.Object.DestroyImmediate(station);
  }
 }
}
