/*
 * Configuration record for one vegetation placement, with a default for every setting, that
 * converts into the game's ZoneSystem.ZoneVegetation. ToZoneVegetations yields one native record
 * per alt-biome parent from AltBiomeCompat, or a single record with an empty parent when the list
 * is empty. ToZoneVegetation uses only AltBiomeParent. ClearArea and ClearRadius are not copied
 * into the native record; the registry keeps them separately.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Compatibility;

namespace Brivovel.Vegetation
{
    public class VegetationDefinition
    {
        public string Name;
        public GameObject Prefab;

        public bool Enable = true;
        public float Min = 1f;
        public float Max = 1f;
        public bool ForcePlacement = false;
        public float ScaleMin = 1f;
        public float ScaleMax = 1f;
        public float RandTilt = 0f;
        public float ChanceToUseGroundTilt = 0f;

        /// <summary>
        /// Nine biome flags are combined with bitwise OR, so a new definition matches all of them
        /// until Biome is narrowed.
        /// </summary>
        public Heightmap.Biome Biome = Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.Mountain
            | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains | Heightmap.Biome.AshLands
            | Heightmap.Biome.DeepNorth | Heightmap.Biome.Ocean | Heightmap.Biome.Mistlands;
        public Heightmap.BiomeArea BiomeArea = Heightmap.BiomeArea.Everything;
        public string AltBiomeParent = string.Empty;
        /// <summary>
        /// Extra parents that AltBiomeCompat.BuildParentList combines with AltBiomeParent.
        /// </summary>
        public string[] AltBiomeParents = null;
        public bool BlockCheck = true;
        public bool SnapToStaticSolid = false;

        public float MinAltitude = 0f;
        public float MaxAltitude = 10000f;
        public float MinVegetation = 0f;
        public float MaxVegetation = 0f;
        public bool SurroundCheckVegetation = false;
        public float SurroundCheckDistance = 20f;
        public int SurroundCheckLayers = 2;
        public float SurroundBetterThanAverage = 0f;

        public float MinOceanDepth = 0f;
        public float MaxOceanDepth = 0f;
        public float MinTilt = 0f;
        public float MaxTilt = 90f;
        public float TerrainDeltaRadius = 0f;
        public float MinTerrainDelta = 0f;
        public float MaxTerrainDelta = 10f;
        public bool SnapToWater = false;
        public float GroundOffset = 0f;

        public int GroupSizeMin = 1;
        public int GroupSizeMax = 1;
        public float GroupRadius = 0f;
        public bool InForest = false;
        public float ForestTresholdMin = 0f;
        public float ForestTresholdMax = 1f;
        public float MinDistanceFromCenter = 0f;
        public float MaxDistanceFromCenter = 0f;

        /// <summary>
        /// Not copied by CreateNativeVegetation. VegetationRegistry.Add passes these to
        /// VegetationClearAreaRegistry, and VegetationBuilder later writes them into the
        /// ExpandWorldData records.
        /// </summary>
        public bool ClearArea = false;
        public float ClearRadius = 0f;

        /// <summary>
        /// Sets only Prefab and Name. A null prefab leaves Name empty, and every other field keeps
        /// its default.
        /// </summary>
        public static VegetationDefinition CreateYamlDefault(GameObject prefab)
        {
            var definition = new VegetationDefinition();
            definition.Prefab = prefab;
            definition.Name = prefab != null ? prefab.name : string.Empty;
            return definition;
        }

        public ZoneSystem.ZoneVegetation ToZoneVegetation()
        {
            var veg = CreateNativeVegetation();
            // Uses only AltBiomeParent and ignores AltBiomeParents, unlike ToZoneVegetations.
            AltBiomeCompat.SetParent(veg, AltBiomeParent);
            return veg;
        }

        /// <summary>
        /// Runs lazily as an iterator. Enumerating it twice builds a second set of new
        /// ZoneVegetation objects.
        /// </summary>
        public IEnumerable<ZoneSystem.ZoneVegetation> ToZoneVegetations()
        {
            var parents = AltBiomeCompat.BuildParentList(AltBiomeParent, AltBiomeParents);
            // An empty parent list still yields one record, with its parent set explicitly to
            // empty.
            if (parents.Count == 0)
            {
                var native = CreateNativeVegetation();
                AltBiomeCompat.SetParent(native, string.Empty);
                yield return native;
                yield break;
            }

            // For example, two parents produce two records that differ only in their parent, and
            // so get different registry keys.
            for (var i = 0; i < parents.Count; i++)
            {
                var veg = CreateNativeVegetation();
                AltBiomeCompat.SetParent(veg, parents[i]);
                yield return veg;
            }
        }

        /// <summary>
        /// Copies each field one to one, except the alt-biome parents and the clear-area pair.
        /// </summary>
        private ZoneSystem.ZoneVegetation CreateNativeVegetation()
        {
            return new ZoneSystem.ZoneVegetation
            {
                m_name = Name,
                m_prefab = Prefab,
                m_enable = Enable,
                m_min = Min,
                m_max = Max,
                m_forcePlacement = ForcePlacement,
                m_scaleMin = ScaleMin,
                m_scaleMax = ScaleMax,
                m_randTilt = RandTilt,
                m_chanceToUseGroundTilt = ChanceToUseGroundTilt,
                m_biome = Biome,
                m_biomeArea = BiomeArea,
                m_blockCheck = BlockCheck,
                m_snapToStaticSolid = SnapToStaticSolid,
                m_minAltitude = MinAltitude,
                m_maxAltitude = MaxAltitude,
                m_minVegetation = MinVegetation,
                m_maxVegetation = MaxVegetation,
                m_surroundCheckVegetation = SurroundCheckVegetation,
                m_surroundCheckDistance = SurroundCheckDistance,
                m_surroundCheckLayers = SurroundCheckLayers,
                m_surroundBetterThanAverage = SurroundBetterThanAverage,
                m_minOceanDepth = MinOceanDepth,
                m_maxOceanDepth = MaxOceanDepth,
                m_minTilt = MinTilt,
                m_maxTilt = MaxTilt,
                m_terrainDeltaRadius = TerrainDeltaRadius,
                m_minTerrainDelta = MinTerrainDelta,
                m_maxTerrainDelta = MaxTerrainDelta,
                m_snapToWater = SnapToWater,
                m_groundOffset = GroundOffset,
                m_groupSizeMin = GroupSizeMin,
                m_groupSizeMax = GroupSizeMax,
                m_groupRadius = GroupRadius,
                m_inForest = InForest,
                m_forestTresholdMin = ForestTresholdMin,
                m_forestTresholdMax = ForestTresholdMax,
                m_minDistanceFromCenter = MinDistanceFromCenter,
                m_maxDistanceFromCenter = MaxDistanceFromCenter
            };
        }
    }
}
