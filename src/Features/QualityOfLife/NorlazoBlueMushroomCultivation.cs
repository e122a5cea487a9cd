/*
 * Lets one sapling prefab be planted in Mountain interiors when the cave blue mushroom option is
 * on, and undoes this when it is off. PreparePrefab records the Piece's own dungeon and biome
 * placement flags the first time it sees that prefab, then applies the config on top of them.
 * Reconcile reapplies every recorded Piece after the setting changes, and Reset writes the
 * recorded flags back and empties the record. A placement-ghost postfix, while the option is on,
 * hides the marker and turns a Valid placement outside an interior into WrongBiome, so planting
 * works only indoors.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

/// Prefab-only replacement for ObtainableBlueMushrooms, reapplied when the config changes.
internal static class NorlazoBlueMushroomCultivation
{
    /// <summary>
    /// Holds the flags each Piece had before Apply first changed them, so later applies and Reset
    /// start from those values rather than from values already changed.
    /// </summary>
    private static readonly Dictionary<Piece, OriginalPlacement> OriginalPlacementFlags = new Dictionary<Piece, OriginalPlacement>();
    private const string PrefabName = "sapling_MushroomBlue_bal";

    internal static void PreparePrefab(GameObject prefab)
    {
        if (prefab == null || !string.Equals(Utils.GetPrefabName(prefab), PrefabName, System.StringComparison.Ordinal)) return;
        Piece piece = prefab.GetComponent<Piece>();
        if (piece == null) return;
        // Flags are recorded only the first time; recording on a repeat call would store values
        // Apply had already changed as the Piece's own.
        if (!OriginalPlacementFlags.TryGetValue(piece, out OriginalPlacement authored))
        {
            authored = new OriginalPlacement { AllowedInDungeons = piece.m_allowedInDungeons, OnlyInBiome = piece.m_onlyInBiome };
            OriginalPlacementFlags.Add(piece, authored);
        }
        Apply(piece, authored);
    }

    internal static void Reconcile()
    {
        foreach (KeyValuePair<Piece, OriginalPlacement> pair in OriginalPlacementFlags)
            if (pair.Key != null) Apply(pair.Key, pair.Value);
    }

    private static void Apply(Piece piece, OriginalPlacement authored)
    {
        if (piece == null) return;
        bool cave = CaveMushroomStatusConfig.CaveBlueMushroom != null && CaveMushroomStatusConfig.CaveBlueMushroom.Value;
        // While the option is on, dungeons are allowed whatever the Piece had; while it is off,
        // the Piece's own value comes back.
        piece.m_allowedInDungeons = cave || authored.AllowedInDungeons;
        // With the option on, placement is limited to the Mountain biome, replacing any recorded
        // biome rule.
        piece.m_onlyInBiome = cave ? Heightmap.Biome.Mountain : authored.OnlyInBiome;
    }

    internal static void Reset()
    {
        foreach (KeyValuePair<Piece, OriginalPlacement> pair in OriginalPlacementFlags)
            if (pair.Key != null) { pair.Key.m_allowedInDungeons = pair.Value.AllowedInDungeons; pair.Key.m_onlyInBiome = pair.Value.OnlyInBiome; }
        // After the restore the record is emptied, so a later PreparePrefab captures the prefab's
        // flags afresh.
        OriginalPlacementFlags.Clear();
    }

    private struct OriginalPlacement { internal bool AllowedInDungeons; internal Heightmap.Biome OnlyInBiome; }
}

[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
internal static class NorlazoMushroomCaveGhostPatch
{
    private static void Postfix(Player __instance)
    {
        if (CaveMushroomStatusConfig.CaveBlueMushroom == null || !CaveMushroomStatusConfig.CaveBlueMushroom.Value ||
            __instance == null || __instance != Player.m_localPlayer || __instance.m_placementGhost == null)
            return;
        string prefab = Utils.GetPrefabName(__instance.m_placementGhost);
        if (prefab != "sapling_MushroomBlue_bal") return;
        if (__instance.m_placementMarkerInstance != null) __instance.m_placementMarkerInstance.SetActive(false);
        // Only a status the game already judged Valid is downgraded, so other rejection reasons
        // are kept.
        if (__instance.m_placementStatus != Player.PlacementStatus.Valid) return;
        // Outside an interior with no building override from EnvMan, the placement becomes
        // WrongBiome and the ghost is marked invalid.
        if (!__instance.InInterior() && (EnvMan.instance == null || !EnvMan.instance.CheckInteriorBuildingOverride()))
        { __instance.m_placementStatus = Player.PlacementStatus.WrongBiome; __instance.SetPlacementGhostValid(false); }
    }
}
