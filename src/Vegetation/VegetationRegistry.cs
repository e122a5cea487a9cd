/*
 * Keeps clear-area settings per created vegetation record in a static table, and provides a
 * registry that appends converted definitions to a target list while rejecting duplicates by
 * content. VegetationRegistry.Add expands a definition into one record per alt-biome parent, thins
 * some Deep North decorations, records the clear-area settings, then appends the record only if
 * its content key is new. BuildVegetationKey joins the prefab name and every placement field into
 * one string, and VegetationBuilder uses the same key to compare records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Vegetation
{
    internal struct VegetationClearAreaSettings
    {
        public bool ClearArea;
        public float ClearRadius;

        public VegetationClearAreaSettings(bool clearArea, float clearRadius)
        {
            ClearArea = clearArea;
            ClearRadius = clearRadius;
        }
    }

    internal static class VegetationClearAreaRegistry
    {
        /// <summary>
        /// Keyed by the record object itself. An entry stays until Reset, or until the record is
        /// registered again with no clear area and a radius of 0 or less.
        /// </summary>
        private static readonly Dictionary<ZoneSystem.ZoneVegetation, VegetationClearAreaSettings> Settings =
            new Dictionary<ZoneSystem.ZoneVegetation, VegetationClearAreaSettings>();

        public static void Register(ZoneSystem.ZoneVegetation vegetation, bool clearArea, float clearRadius)
        {
            if (vegetation == null) return;
            // With nothing to keep, any earlier entry is removed. For example, clearArea false
            // with radius 0 removes the entry, but false with radius 5 is still stored.
            if (!clearArea && clearRadius <= 0f)
            {
                Settings.Remove(vegetation);
                return;
            }

            Settings[vegetation] = new VegetationClearAreaSettings(clearArea, clearRadius);
        }

        public static void Reset()
        {
            Settings.Clear();
        }

        public static bool TryGet(ZoneSystem.ZoneVegetation vegetation, out VegetationClearAreaSettings settings)
        {
            return Settings.TryGetValue(vegetation, out settings);
        }
    }

    public class VegetationRegistry
    {
        private readonly List<ZoneSystem.ZoneVegetation> _target;
        private readonly HashSet<string> _createdKeys = new HashSet<string>();

        public VegetationRegistry(List<ZoneSystem.ZoneVegetation> target)
        {
            _target = target;
        }

        public bool Add(VegetationDefinition definition)
        {
            if (definition == null || definition.Prefab == null) return false;

            var added = false;
            foreach (var veg in definition.ToZoneVegetations())
            {
                // Density is adjusted before the key is built, so the key holds the scaled m_min
                // and m_max.
                AdjustDeepNorthDecorationDensity(veg);
                // Registered even when the record turns out to be a duplicate and is not added to
                // the target.
                VegetationClearAreaRegistry.Register(veg, definition.ClearArea, definition.ClearRadius);
                var key = BuildVegetationKey(veg);
                // Duplicates are detected by content key across every Add call since the last
                // Reset.
                if (!_createdKeys.Add(key))
                {
                    ModLog.Warning("VegetationRegistry: skipped duplicate created vegetation: " + key);
                    continue;
                }

                _target.Add(veg);
                added = true;
            }

            // True if at least one record was appended.
            return added;
        }

        /// <summary>
        /// Scales m_min and m_max down for Deep North prefabs whose names end in _bal. The named
        /// filler prefabs are always scaled; other decorations are scaled only when they ask for
        /// enough instances.
        /// </summary>
        private static void AdjustDeepNorthDecorationDensity(ZoneSystem.ZoneVegetation vegetation)
        {
            if (vegetation == null || vegetation.m_prefab == null) return;
            // Exact equality, so a mask that combines DeepNorth with other biomes is left
            // unchanged.
            if (vegetation.m_biome != Heightmap.Biome.DeepNorth) return;

            var name = vegetation.m_prefab.name;
            if (string.IsNullOrEmpty(name) || !name.EndsWith("_bal", StringComparison.Ordinal)) return;

            var isDecoration = name.StartsWith("Pickable_", StringComparison.Ordinal)
                || name.IndexOf("Tree", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Cliff", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Deposit", StringComparison.OrdinalIgnoreCase) >= 0;

            var isLowVisualFiller = name == "ormbunke_blue_bal"
                || name == "shrub_bal"
                || name == "BushBlue_bal"
                || name == "DeadBush_bal"
                || name == "DryBush1_bal"
                || name == "DryBush2_bal";
            var isIceFiller = name == "icePlate_bal"
                || name == "iceLump_bal"
                || name == "rock2_ice_bal"
                || name == "rock3_ice_bal";
            // Names containing Berry are exempt even when they otherwise qualify.
            if ((!isDecoration && !isLowVisualFiller && !isIceFiller) || name.IndexOf("Berry", StringComparison.OrdinalIgnoreCase) >= 0) return;
            // General decorations with m_max below 4 keep their density.
            if (!isLowVisualFiller && !isIceFiller && (vegetation.m_max < 4f || (vegetation.m_forcePlacement && vegetation.m_max < 2f))) return;

            // For example, icePlate_bal with min 2 and max 8 becomes 0.5 and 2, and a Tree prefab
            // with max 10 becomes 5.5.
            var fillerScale = name == "icePlate_bal"
                ? 0.25f
                : isLowVisualFiller ? 0.3f
                : isIceFiller ? 0.37f
                : 0.55f;

            vegetation.m_min *= fillerScale;
            vegetation.m_max *= fillerScale;
        }

        public void Reset()
        {
            // Clears only the duplicate keys. VegetationBuilder.Reset clears the target list and
            // the clear-area table separately.
            _createdKeys.Clear();
        }

        /// <summary>
        /// Joins fields with "|" using each value's default ToString, so floats are formatted by
        /// the current culture. A missing prefab contributes an empty name.
        /// </summary>
        public static string BuildVegetationKey(ZoneSystem.ZoneVegetation veg)
        {
            return string.Join("|", new object[]
            {
                veg.m_prefab != null ? veg.m_prefab.name : "",
                veg.m_name ?? "",
                veg.m_enable,
                veg.m_biome,
                veg.m_biomeArea,
                Core.Compatibility.AltBiomeCompat.GetParent(veg),
                veg.m_min,
                veg.m_max,
                veg.m_forcePlacement,
                veg.m_groupSizeMin,
                veg.m_groupSizeMax,
                veg.m_groupRadius,
                veg.m_minAltitude,
                veg.m_maxAltitude,
                veg.m_minOceanDepth,
                veg.m_maxOceanDepth,
                veg.m_minTilt,
                veg.m_maxTilt,
                veg.m_terrainDeltaRadius,
                veg.m_minTerrainDelta,
                veg.m_maxTerrainDelta,
                veg.m_scaleMin,
                veg.m_scaleMax,
                veg.m_randTilt,
                veg.m_chanceToUseGroundTilt,
                veg.m_groundOffset,
                veg.m_snapToWater,
                veg.m_snapToStaticSolid,
                veg.m_blockCheck,
                veg.m_inForest,
                veg.m_forestTresholdMin,
                veg.m_forestTresholdMax,
                veg.m_surroundCheckVegetation,
                veg.m_surroundCheckDistance,
                veg.m_surroundCheckLayers,
                veg.m_surroundBetterThanAverage,
                veg.m_minDistanceFromCenter,
                veg.m_maxDistanceFromCenter,
                veg.m_minVegetation,
                veg.m_maxVegetation
            });
        }
    }
}
