using System;
using System.Collections.Generic;

namespace Brivovel.Locations
{
    /// <summary>
    /// Shared world-generation helpers. Instance names are reduced to their prefab names once and
    /// kept for the session; Reset clears that scratch cache.
    /// </summary>
    internal static class WorldGenRuntimeService
    {
        private static readonly Dictionary<string, string> PrefabNames = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// The prefab name as VegetationDropFix.editZnetName gives it. Example: "Troll (1)(Clone)"
        /// becomes "Troll". A null name throws.
        /// </summary>
        internal static string editZnetName(string name)
        {
            string result;
            if (PrefabNames.TryGetValue(name, out result)) return result;
            result = Brivovel.Core.Launch.vegetationDropFix.editZnetName(name);
            if (PrefabNames.Count > 4096) PrefabNames.Clear();
            PrefabNames[name] = result;
            return result;
        }

        internal static void Reset()
        {
            PrefabNames.Clear();
        }
    }
}
