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
        /// Removes the "(Clone)" marker and everything from the first "(" onward, then trims, as
        /// VegetationDropFix.editZnetName does. Example: "Troll (1)(Clone)" becomes "Troll". A null
        /// name throws.
        /// </summary>
        internal static string editZnetName(string name)
        {
            string result;
            if (PrefabNames.TryGetValue(name, out result)) return result;
            result = name.Replace("(Clone)", "");
            int cloneIndex = result.IndexOf("(");
            if (cloneIndex >= 0)
                result = result.Substring(0, cloneIndex);
            result = result.Trim();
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
