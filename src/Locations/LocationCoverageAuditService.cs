/*
 * Checks, once per ZoneSystem instance, that every location prefab in AssetRegistry.Locations also
 * appears by prefab name in the live ZoneSystem.m_locations list. It logs an OK line or a sorted
 * warning naming the prefabs that are missing. Run remembers the last instance it audited, and
 * Reset clears that so the same instance can be audited again.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Locations
{
    internal static class LocationCoverageAuditService
    {
        /// <summary>
        /// Compared by reference, so repeated Run calls with the same instance do nothing until
        /// Reset is called or a different instance is passed.
        /// </summary>
        private static ZoneSystem _lastZoneSystem;

        internal static void Reset()
        {
            _lastZoneSystem = null;
        }

        internal static void Run(ZoneSystem zoneSystem)
        {
            // The instance is recorded only after these checks pass, so a skipped call does not
            // stop a later audit of the same instance.
            if (!UnboundConfig.FullDiagnosticsEnabled || zoneSystem == null || zoneSystem.m_locations == null || ReferenceEquals(_lastZoneSystem, zoneSystem))
                return;

            _lastZoneSystem = zoneSystem;
            // Ordinal matching means names that differ only in case do not match; null or empty
            // prefab names are skipped.
            var zoneLocationNames = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < zoneSystem.m_locations.Count; i++)
            {
                ZoneSystem.ZoneLocation loc = zoneSystem.m_locations[i];
                if (loc != null && !string.IsNullOrEmpty(loc.m_prefabName)) zoneLocationNames.Add(loc.m_prefabName);
            }

            var loaded = new List<string>();
            for (int i = 0; i < AssetRegistry.Locations.Count; i++)
            {
                GameObject prefab = AssetRegistry.Locations[i];
                // For example, registry prefabs A and B with only A in m_locations give a warning
                // naming B; a name repeated in the registry is listed once for each copy.
                if (prefab != null && !string.IsNullOrEmpty(prefab.name) && !zoneLocationNames.Contains(prefab.name)) loaded.Add(prefab.name);
            }

            if (loaded.Count == 0) ModLog.DiagnosticInfo("Locations", "NORLAZO-owned custom location coverage OK. Foreign/vanilla location IDs are intentionally ignored.");
            else
            {
                // Sorting keeps the warning text stable no matter what order the registry holds
                // its prefabs in.
                loaded.Sort(StringComparer.Ordinal);
                ModLog.DiagnosticWarning("Locations", "NORLAZO-owned custom location prefab(s) are loaded but absent from the live ZoneSystem list: " + string.Join(", ", loaded.ToArray()));
            }
        }
    }
}
