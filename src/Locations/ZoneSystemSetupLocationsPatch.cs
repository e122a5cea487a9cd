using System;
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using HarmonyLib;

namespace Brivovel.Locations
{
    /// <summary>
    /// After the game assembles its location and vegetation lists (AltBiome lists included), this
    /// removes only the legacy Meteorite location, adds the NORLAZO location records the list
    /// lacks, then applies the LocationBuilder and VegetationBuilder edits. A category owned by
    /// Expand World Data is left to it.
    /// </summary>
    [HarmonyPatch(typeof(ZoneSystem), "SetupLocations")]
    internal static class ZoneSystemSetupLocationsPatch
    {
        private const string LegacyMeteoriteId = "Meteorite";

        private static void Postfix(ZoneSystem __instance)
        {
            if (__instance == null || !FeatureGate.Enabled(RuntimeFeature.World)) return;
            try
            {
                if (__instance.m_locations != null && !ExpandWorldOwnership.Owns("Location"))
                {
                    __instance.m_locations.RemoveAll(x => x != null && string.Equals(x.m_prefabName, LegacyMeteoriteId, StringComparison.Ordinal));
                    AddMissing(__instance.m_locations, LocationBuilder.zoneLocations);
                    LocationBuilder.RemoveReleaseLocationAltBlocks(__instance);
                    Launch.locationBuilder.ApplyNativeDirectives(__instance.m_locations);
                    Launch.locationBuilder.editLocations(__instance.m_locations);
                }
                if (__instance.m_vegetation != null && !ExpandWorldOwnership.Owns("Vegetation"))
                    Launch.vegetationBuilder.editVege(__instance.m_vegetation);
                LocationCoverageAuditService.Run(__instance);
            }
            catch (Exception ex)
            {
                ModLog.Warning("RalneZo: SetupLocations edits failed: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Appends records whose prefab name and AltBiome parent are not yet in the list, so a
        /// repeated SetupLocations never adds a second copy.
        /// </summary>
        private static void AddMissing(List<ZoneSystem.ZoneLocation> target, List<ZoneSystem.ZoneLocation> source)
        {
            var existing = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < target.Count; i++)
                if (target[i] != null) existing.Add(target[i].m_prefabName + "|" + AltBiomeCompat.GetParent(target[i]));
            for (int i = 0; i < source.Count; i++)
            {
                ZoneSystem.ZoneLocation location = source[i];
                if (location == null || string.IsNullOrEmpty(location.m_prefabName)) continue;
                if (existing.Add(location.m_prefabName + "|" + AltBiomeCompat.GetParent(location))) target.Add(location);
            }
        }
    }
}
