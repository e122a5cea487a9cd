/*
 * Builds vegetation definitions from sparse overrides. An Entry names a prefab and holds nullable
 * settings. Create starts from VegetationDefinition.CreateYamlDefault for the given GameObject,
 * then copies over only the settings that were assigned. Entries built from positional table rows
 * assign nothing but Enable = false, so they yield a disabled default. Pair is a shorthand that
 * returns its float arguments as an array.
 */
using UnityEngine;

namespace Brivovel.Vegetation
{
    public static partial class CustomVegetationDefinitions
    {
        /// <summary>
        /// The params array is returned as is, so Pair(0.5f, 2f) gives a two-element array {0.5, 2}
        /// and Pair() gives an empty one.
        /// </summary>
        private static float[] Pair(params float[] values)
        {
            return values;
        }

        /// <summary>
        /// Optional overrides for one vegetation definition, applied on top of the YAML default
        /// when Create is called.
        /// </summary>
        private sealed class Entry
        {
            /// <summary>
            /// Name of the targeted prefab, fixed at construction; Create does not read it and
            /// works on the GameObject passed in.
            /// </summary>
            public readonly string Prefab;
            /// <summary>
            /// Every setting below is nullable: null keeps the value CreateYamlDefault produced,
            /// while any assigned value, including false or zero, replaces it.
            /// </summary>
            public bool? Enable { get; set; }
            public float? Min { get; set; }
            public float? Max { get; set; }
            public bool? ForcePlacement { get; set; }
            public float? ScaleMin { get; set; }
            public float? ScaleMax { get; set; }
            public float? RandTilt { get; set; }
            public float? ChanceToUseGroundTilt { get; set; }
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

            /// <summary>
            /// The name-only constructor leaves every setting null, so Create on such an entry
            /// returns the YAML default unchanged.
            /// </summary>
            public Entry(string prefab)
            {
                Prefab = prefab;
            }

            /// <summary>
            /// The positional rows of the table. No file says which settings their columns stand
            /// for, so a row stays disabled until its columns are mapped to the settings above.
            /// </summary>
            public Entry(string prefab, int variant, float a, float b, float c, float d, float e, float f, float g, float h,
                float[] first, float[] second, float[] third, float[] group)
                : this(prefab)
            {
                // Enable is the only setting assigned here, so Create returns the YAML default
                // with Enable forced to false.
                Enable = false;
            }

            /// <summary>
            /// Produces a fresh definition for the resolved prefab: the default comes first and
            /// each override is copied onto it, so any definition field without a matching property
            /// here always keeps its default.
            /// </summary>
            public VegetationDefinition Create(GameObject prefab)
            {
                // The default must be built first because every line below only overwrites fields
                // on it; the entry itself is not modified, so Create can be called again for
                // another prefab.
                var definition = VegetationDefinition.CreateYamlDefault(prefab);
                // Example: an entry with Min = 0 and Max = null yields the default with Min set to
                // 0 and Max untouched, since the test is HasValue and not the value itself.
                if (Enable.HasValue) definition.Enable = Enable.Value;
                if (Min.HasValue) definition.Min = Min.Value;
                if (Max.HasValue) definition.Max = Max.Value;
                if (ForcePlacement.HasValue) definition.ForcePlacement = ForcePlacement.Value;
                if (ScaleMin.HasValue) definition.ScaleMin = ScaleMin.Value;
                if (ScaleMax.HasValue) definition.ScaleMax = ScaleMax.Value;
                if (RandTilt.HasValue) definition.RandTilt = RandTilt.Value;
                if (ChanceToUseGroundTilt.HasValue) definition.ChanceToUseGroundTilt = ChanceToUseGroundTilt.Value;
                // Biome and BiomeArea are nullable enums, so an unset entry keeps the default's
                // biome selection rather than taking the enum's zero value.
                if (Biome.HasValue) definition.Biome = Biome.Value;
                if (BiomeArea.HasValue) definition.BiomeArea = BiomeArea.Value;
                if (BlockCheck.HasValue) definition.BlockCheck = BlockCheck.Value;
                if (SnapToStaticSolid.HasValue) definition.SnapToStaticSolid = SnapToStaticSolid.Value;
                if (MinAltitude.HasValue) definition.MinAltitude = MinAltitude.Value;
                if (MaxAltitude.HasValue) definition.MaxAltitude = MaxAltitude.Value;
                if (MinVegetation.HasValue) definition.MinVegetation = MinVegetation.Value;
                if (MaxVegetation.HasValue) definition.MaxVegetation = MaxVegetation.Value;
                if (SurroundCheckVegetation.HasValue) definition.SurroundCheckVegetation = SurroundCheckVegetation.Value;
                if (SurroundCheckDistance.HasValue) definition.SurroundCheckDistance = SurroundCheckDistance.Value;
                if (SurroundCheckLayers.HasValue) definition.SurroundCheckLayers = SurroundCheckLayers.Value;
                if (SurroundBetterThanAverage.HasValue) definition.SurroundBetterThanAverage = SurroundBetterThanAverage.Value;
                if (MinOceanDepth.HasValue) definition.MinOceanDepth = MinOceanDepth.Value;
                if (MaxOceanDepth.HasValue) definition.MaxOceanDepth = MaxOceanDepth.Value;
                if (MinTilt.HasValue) definition.MinTilt = MinTilt.Value;
                if (MaxTilt.HasValue) definition.MaxTilt = MaxTilt.Value;
                if (TerrainDeltaRadius.HasValue) definition.TerrainDeltaRadius = TerrainDeltaRadius.Value;
                if (MinTerrainDelta.HasValue) definition.MinTerrainDelta = MinTerrainDelta.Value;
                if (MaxTerrainDelta.HasValue) definition.MaxTerrainDelta = MaxTerrainDelta.Value;
                if (SnapToWater.HasValue) definition.SnapToWater = SnapToWater.Value;
                if (GroundOffset.HasValue) definition.GroundOffset = GroundOffset.Value;
                if (GroupSizeMin.HasValue) definition.GroupSizeMin = GroupSizeMin.Value;
                if (GroupSizeMax.HasValue) definition.GroupSizeMax = GroupSizeMax.Value;
                if (GroupRadius.HasValue) definition.GroupRadius = GroupRadius.Value;
                if (InForest.HasValue) definition.InForest = InForest.Value;
                if (ForestTresholdMin.HasValue) definition.ForestTresholdMin = ForestTresholdMin.Value;
                if (ForestTresholdMax.HasValue) definition.ForestTresholdMax = ForestTresholdMax.Value;
                if (MinDistanceFromCenter.HasValue) definition.MinDistanceFromCenter = MinDistanceFromCenter.Value;
                if (MaxDistanceFromCenter.HasValue) definition.MaxDistanceFromCenter = MaxDistanceFromCenter.Value;
                if (ClearArea.HasValue) definition.ClearArea = ClearArea.Value;
                if (ClearRadius.HasValue) definition.ClearRadius = ClearRadius.Value;
                return definition;
            }
        }
    }
}
