using System;
using System.Collections.Generic;

namespace Brivovel.Vegetation
{
    /// <summary>
    /// In-place edits of the game's own vegetation records, keyed by prefab name. editVege runs
    /// them before the mod's own records are registered and merged.
    /// </summary>
    internal static class VanillaVegetationEdits
    {
        /// <summary>
        /// One edit per prefab name, applied to every record of that prefab. Ordinal names.
        /// </summary>
        private static readonly Dictionary<string, Action<ZoneSystem.ZoneVegetation>> Edits =
            new Dictionary<string, Action<ZoneSystem.ZoneVegetation>>(StringComparer.Ordinal);

        internal static void Apply(List<ZoneSystem.ZoneVegetation> vegetation)
        {
            if (vegetation == null) return;
            for (int i = 0; i < vegetation.Count; i++)
            {
                ZoneSystem.ZoneVegetation veg = vegetation[i];
                if (veg == null || veg.m_prefab == null) continue;
                Action<ZoneSystem.ZoneVegetation> edit;
                if (Edits.TryGetValue(veg.m_prefab.name, out edit)) edit(veg);
            }
        }

        internal static IEnumerable<string> GetEditedPrefabNames()
        {
            return Edits.Keys;
        }
    }
}
