/*
 * Adds extra spawn rules for existing game prefabs to a VegetationRegistry. Entries is a sparse
 * table of overrides. Register looks up each entry's prefab in the live ZNetScene and turns each
 * one it finds into a VegetationDefinition through Entry.Create, which starts from the YAML
 * defaults and overwrites only the fields that entry sets. The _registered flag ties Register to
 * ResetRuntimeState: after one call that gets past its checks, nothing more is added until the
 * flag is cleared. GetEditedPrefabNames reports the distinct prefab names from the same table
 * without touching the scene.
 */
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Vegetation;

// Definicje nowej vegetation dla vanilla-prefab spawnow.
// Prefaby, ktore nie istnieja, pomijamy z warningiem.
//
// Rejestracja TYLKO gdy ZNetScene.instance.m_namedPrefabs != null i niepusty dict.
public static class VanillaPrefabVegetationDefinitions
{
    /// <summary>
    /// True once Register has passed its readiness checks; within this class only ResetRuntimeState
    /// clears it.
    /// </summary>
    private static bool _registered;

    public static void Register(VegetationRegistry registry)
    {
        // Returns without marking itself done when the registry or scene is not ready, so a call
        // made before prefabs load changes nothing and a later call can still register.
        if (_registered || registry == null || ZNetScene.instance == null || ZNetScene.instance.m_namedPrefabs == null || ZNetScene.instance.m_namedPrefabs.Count == 0)
        {
            return;
        }

        // The flag is set before the loop, so the table is added only once even when some prefabs
        // are missing and get skipped below.
        _registered = true;
        for (int i = 0; i < Entries.Length; i++)
        {
            GameObject prefab = FindPrefab(Entries[i].Prefab);
            if (prefab == null)
            {
                // A missing prefab skips just this entry, and the rest of the table is still
                // registered. The skipped entry is not retried while the flag stays set.
                ModLog.Warning("VanillaPrefabVegetationDefinitions: prefab not found: " + Entries[i].Prefab);
                continue;
            }
            // Entries that share a prefab, such as the three Pickable_Stone rows, each add their
            // own definition, so one prefab can spawn under several rule sets.
            registry.Add(Entries[i].Create(prefab));
        }
    }

    /// <summary>
    /// Clearing the flag lets the next Register call add the whole table again to whatever registry
    /// it is given.
    /// </summary>
    internal static void ResetRuntimeState()
    {
        _registered = false;
    }

    /// <summary>
    /// Worked example: the table has 11 entries but only 7 distinct names. In first-seen order they
    /// are Pinetree_01, Pickable_BogIronOre, Beech_Sapling, Birch_Sapling, Pickable_Branch,
    /// Pickable_Stone and rock4_coast. Names are listed whether or not the prefab exists in the
    /// scene.
    /// </summary>
    public static List<string> GetEditedPrefabNames()
    {
        List<string> result = new List<string>();
        HashSet<string> uniq = new HashSet<string>(System.StringComparer.Ordinal);
        for (int i = 0; i < Entries.Length; i++)
        {
            Entry e = Entries[i];
            // Null entries and empty names are skipped. The ordinal set is case-sensitive, so
            // names that differ only in case would both be listed.
            if (e == null || string.IsNullOrEmpty(e.Prefab)) continue;
            if (uniq.Add(e.Prefab)) result.Add(e.Prefab);
        }
        return result;
    }

    // ZNetScene.GetPrefab(name) -> null jesli brak; fallback scan m_prefabs.
    private static GameObject FindPrefab(string name)
    {
        ZNetScene scene = ZNetScene.instance;
        if (scene == null) return null;
        GameObject go = scene.GetPrefab(name);
        if (go != null) return go;
        if (scene.m_prefabs == null) return null;
        for (int i = 0; i < scene.m_prefabs.Count; i++)
        {
            GameObject candidate = scene.m_prefabs[i];
            // The scan matches the object name exactly and returns the first hit, covering prefabs
            // that GetPrefab did not return.
            if (candidate != null && candidate.name == name) return candidate;
        }
        return null;
    }

    /// <summary>
    /// Order affects only the output order of GetEditedPrefabNames, because each entry is
    /// registered on its own. On several rows Min equals Max, which leaves no spread between the
    /// two bounds.
    /// </summary>
    private static readonly Entry[] Entries = new Entry[]
    {
        new Entry("Pinetree_01")
        {
            // Only properties set in an initializer override the default; the rest stay null and
            // keep what CreateYamlDefault produced.
            Enable = true, Min = 5f, Max = 7f, ScaleMin = 2f, ScaleMax = 2.5f, RandTilt = 4f,
            Biome = Heightmap.Biome.BlackForest, BiomeArea = Heightmap.BiomeArea.Median,
            MinAltitude = 0f, MaxAltitude = 1000f, MaxTilt = 30f, MaxTerrainDelta = 20f,
        },
        new Entry("Pickable_BogIronOre")
        {
            Enable = true, Min = 2f, Max = 4f, ForcePlacement = true,
            Biome = Heightmap.Biome.Swamp, BiomeArea = Heightmap.BiomeArea.Median,
            BlockCheck = true, MinAltitude = -2f, MaxAltitude = 1f, MaxTerrainDelta = 20f,
            GroupSizeMin = 1, GroupSizeMax = 1, GroupRadius = 8f, ClearArea = true, ClearRadius = 4f,
        },
        new Entry("Beech_Sapling")
        {
            Enable = true, Min = 0.4f, Max = 0.8f, ForcePlacement = false,
            ScaleMin = 0.75f, ScaleMax = 1.25f, RandTilt = 11f, ChanceToUseGroundTilt = 0.3f,
            Biome = Heightmap.Biome.Meadows, BlockCheck = false,
            MinAltitude = 0f, MaxAltitude = 99f, MaxOceanDepth = 28f, MaxTilt = 30f, MaxTerrainDelta = 30f,
            GroupSizeMin = 1, GroupSizeMax = 2, GroupRadius = 10f,
            InForest = true, ForestTresholdMin = 0.1f, ForestTresholdMax = 1.05f,
        },
        new Entry("Birch_Sapling")
        {
            Enable = true, Min = 0.35f, Max = 0.8f, ForcePlacement = false,
            ScaleMin = 0.75f, ScaleMax = 1.25f, RandTilt = 11f, ChanceToUseGroundTilt = 0.3f,
            Biome = Heightmap.Biome.Meadows | Heightmap.Biome.Plains, BlockCheck = false,
            MinAltitude = 0f, MaxAltitude = 99f, MaxOceanDepth = 28f, MaxTilt = 30f, MaxTerrainDelta = 30f,
            GroupSizeMin = 1, GroupSizeMax = 2, GroupRadius = 10f,
            InForest = true, ForestTresholdMin = 0.1f, ForestTresholdMax = 1.05f,
        },
        new Entry("Pickable_Branch")
        {
            Enable = true, Min = 8f, Max = 8f, ForcePlacement = true, ChanceToUseGroundTilt = 1f,
            Biome = Heightmap.Biome.BlackForest, BlockCheck = false,
            MinAltitude = 0f, MaxAltitude = 1000f, MaxTerrainDelta = 2f,
            InForest = true, ForestTresholdMax = 1.1f,
        },
        new Entry("Pickable_Stone")
        {
            Enable = true, Min = 12f, Max = 12f, ForcePlacement = true, ChanceToUseGroundTilt = 1f,
            Biome = Heightmap.Biome.BlackForest, BlockCheck = false,
            MinAltitude = 0f, MaxAltitude = 1000f, MinTilt = 22f, MaxTerrainDelta = 2f,
            GroupSizeMin = 1, GroupSizeMax = 2, GroupRadius = 3f,
        },
        new Entry("rock4_coast")
        {
            Enable = true, Min = 0.8f, Max = 1.4f, ScaleMin = 0.6f, ScaleMax = 1.2f, RandTilt = 15f,
            Biome = Heightmap.Biome.Swamp, BlockCheck = false,
            MinAltitude = -3f, MaxAltitude = -0.3f, MinOceanDepth = 0f, MaxOceanDepth = 38f, MaxTerrainDelta = 6f,
            GroupSizeMin = 1, GroupSizeMax = 1, GroupRadius = 22f,
        },
        new Entry("Pickable_Branch")
        {
            Enable = true, Min = 8f, Max = 8f, ForcePlacement = true, ChanceToUseGroundTilt = 1f,
            Biome = Heightmap.Biome.Swamp, BlockCheck = false,
            MinAltitude = -2f, MaxAltitude = 1000f, MaxTerrainDelta = 8f,
        },
        new Entry("Pickable_Stone")
        {
            Enable = true, Min = 8f, Max = 8f, ForcePlacement = true, ChanceToUseGroundTilt = 1f,
            Biome = Heightmap.Biome.Swamp, BlockCheck = false,
            MinAltitude = -2f, MaxAltitude = 1000f, MinTilt = 0f, MaxTerrainDelta = 8f,
            GroupSizeMin = 1, GroupSizeMax = 1, GroupRadius = 3f,
        },
        new Entry("Pickable_Stone")
        {
            Enable = true, Min = 3f, Max = 3f, ForcePlacement = true, ChanceToUseGroundTilt = 1f,
            Biome = Heightmap.Biome.Swamp, BlockCheck = false,
            MinAltitude = -3f, MaxAltitude = 1000f, MaxTerrainDelta = 8f,
            GroupRadius = 1f,
        },
        new Entry("rock4_coast")
        {
            Enable = true, Min = 7f, Max = 9f, ScaleMin = 0.6f, ScaleMax = 1.2f, RandTilt = 15f,
            Biome = Heightmap.Biome.DeepNorth, BlockCheck = false,
            MinAltitude = -3f, MaxAltitude = -0.3f, MinOceanDepth = 0f, MaxOceanDepth = 38f, MaxTerrainDelta = 6f,
            GroupSizeMin = 1, GroupSizeMax = 1, GroupRadius = 18f,
        },
    };

    /// <summary>
    /// Sparse override record. Every setting is nullable, so null means "not specified", which is
    /// different from false or zero. An explicit 0f, such as MinTilt = 0f on one Swamp stone row,
    /// does overwrite the default.
    /// </summary>
    private sealed class Entry
    {
        /// <summary>
        /// Resolved by FindPrefab at registration time; also the key that GetEditedPrefabNames
        /// deduplicates on.
        /// </summary>
        public readonly string Prefab;
        public bool? Enable { get; set; }
        public float? Min { get; set; }
        public float? Max { get; set; }
        public bool? ForcePlacement { get; set; }
        public float? ScaleMin { get; set; }
        public float? ScaleMax { get; set; }
        public float? RandTilt { get; set; }
        public float? ChanceToUseGroundTilt { get; set; }
        /// <summary>
        /// Biome values may be OR-combined, as Birch_Sapling does with Meadows and Plains, so one
        /// definition can list several biomes.
        /// </summary>
        public Heightmap.Biome? Biome { get; set; }
        public Heightmap.BiomeArea? BiomeArea { get; set; }
        public bool? BlockCheck { get; set; }
        public bool? SnapToStaticSolid { get; set; }
        public float? MinAltitude { get; set; }
        public float? MaxAltitude { get; set; }
        public float? MinVegetation { get; set; }
        public float? MaxVegetation { get; set; }
        public bool? SurroundCheckVegetation { get; set; }
        public float? SurroundCheckDistance { get; set; }
        public int? SurroundCheckLayers { get; set; }
        public float? SurroundBetterThanAverage { get; set; }
        public float? MinOceanDepth { get; set; }
        public float? MaxOceanDepth { get; set; }
        public float? MinTilt { get; set; }
        public float? MaxTilt { get; set; }
        public float? TerrainDeltaRadius { get; set; }
        public float? MinTerrainDelta { get; set; }
        public float? MaxTerrainDelta { get; set; }
        /// <summary>
        /// SnapToWater, like GroundOffset, TerrainDeltaRadius and the distance-from-center pair, is
        /// set by no row in the table, so those fields always keep the default.
        /// </summary>
        public bool? SnapToWater { get; set; }
        public float? GroundOffset { get; set; }
        public int? GroupSizeMin { get; set; }
        public int? GroupSizeMax { get; set; }
        public float? GroupRadius { get; set; }
        public bool? InForest { get; set; }
        public float? ForestTresholdMin { get; set; }
        public float? ForestTresholdMax { get; set; }
        public float? MinDistanceFromCenter { get; set; }
        public float? MaxDistanceFromCenter { get; set; }
        public bool? ClearArea { get; set; }
        public float? ClearRadius { get; set; }

        public Entry(string prefab)
        {
            Prefab = prefab;
        }

        /// <summary>
        /// Copies overrides one by one onto a new default definition. The prefab passed in is never
        /// null here, because Register skips entries whose prefab was not found.
        /// </summary>
        public VegetationDefinition Create(GameObject prefab)
        {
            // Every field not overridden below comes from this default, so a change to
            // CreateYamlDefault reaches all of these entries.
            VegetationDefinition def = VegetationDefinition.CreateYamlDefault(prefab);
            if (Enable != null) def.Enable = Enable.Value;
            if (Min != null) def.Min = Min.Value;
            if (Max != null) def.Max = Max.Value;
            if (ForcePlacement != null) def.ForcePlacement = ForcePlacement.Value;
            if (ScaleMin != null) def.ScaleMin = ScaleMin.Value;
            if (ScaleMax != null) def.ScaleMax = ScaleMax.Value;
            if (RandTilt != null) def.RandTilt = RandTilt.Value;
            if (ChanceToUseGroundTilt != null) def.ChanceToUseGroundTilt = ChanceToUseGroundTilt.Value;
            if (Biome != null) def.Biome = Biome.Value;
            if (BiomeArea != null) def.BiomeArea = BiomeArea.Value;
            if (BlockCheck != null) def.BlockCheck = BlockCheck.Value;
            if (SnapToStaticSolid != null) def.SnapToStaticSolid = SnapToStaticSolid.Value;
            if (MinAltitude != null) def.MinAltitude = MinAltitude.Value;
            if (MaxAltitude != null) def.MaxAltitude = MaxAltitude.Value;
            if (MinVegetation != null) def.MinVegetation = MinVegetation.Value;
            if (MaxVegetation != null) def.MaxVegetation = MaxVegetation.Value;
            if (SurroundCheckVegetation != null) def.SurroundCheckVegetation = SurroundCheckVegetation.Value;
            if (SurroundCheckDistance != null) def.SurroundCheckDistance = SurroundCheckDistance.Value;
            if (SurroundCheckLayers != null) def.SurroundCheckLayers = SurroundCheckLayers.Value;
            if (SurroundBetterThanAverage != null) def.SurroundBetterThanAverage = SurroundBetterThanAverage.Value;
            if (MinOceanDepth != null) def.MinOceanDepth = MinOceanDepth.Value;
            if (MaxOceanDepth != null) def.MaxOceanDepth = MaxOceanDepth.Value;
            if (MinTilt != null) def.MinTilt = MinTilt.Value;
            if (MaxTilt != null) def.MaxTilt = MaxTilt.Value;
            if (TerrainDeltaRadius != null) def.TerrainDeltaRadius = TerrainDeltaRadius.Value;
            if (MinTerrainDelta != null) def.MinTerrainDelta = MinTerrainDelta.Value;
            if (MaxTerrainDelta != null) def.MaxTerrainDelta = MaxTerrainDelta.Value;
            if (SnapToWater != null) def.SnapToWater = SnapToWater.Value;
            if (GroundOffset != null) def.GroundOffset = GroundOffset.Value;
            if (GroupSizeMin != null) def.GroupSizeMin = GroupSizeMin.Value;
            if (GroupSizeMax != null) def.GroupSizeMax = GroupSizeMax.Value;
            // GroupRadius can be set without group sizes, as on one Swamp stone row, and then the
            // default sizes stay in place.
            if (GroupRadius != null) def.GroupRadius = GroupRadius.Value;
            if (InForest != null) def.InForest = InForest.Value;
            if (ForestTresholdMin != null) def.ForestTresholdMin = ForestTresholdMin.Value;
            if (ForestTresholdMax != null) def.ForestTresholdMax = ForestTresholdMax.Value;
            if (MinDistanceFromCenter != null) def.MinDistanceFromCenter = MinDistanceFromCenter.Value;
            if (MaxDistanceFromCenter != null) def.MaxDistanceFromCenter = MaxDistanceFromCenter.Value;
            // Among the rows, only Pickable_BogIronOre sets ClearArea and ClearRadius.
            if (ClearArea != null) def.ClearArea = ClearArea.Value;
            if (ClearRadius != null) def.ClearRadius = ClearRadius.Value;
            return def;
        }
    }
}
