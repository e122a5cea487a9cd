/*
 * Maps six alchemy base prefab ids to fixed definitions and answers lookups by exact id. Three
 * bases are tiered (Minor, Medium, Major). The other three are special and have no tier.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
    internal static class AlchemyBaseCatalog
    {
        /// <summary>
        /// The ordinal comparer makes every lookup case-sensitive and exact, so
        /// "meadbase_minor_bal" finds nothing. Each key must match the PrefabId passed to Base on
        /// the same line.
        /// </summary>
        private static readonly Dictionary<string, AlchemyBaseDefinition> ByPrefab = new Dictionary<string, AlchemyBaseDefinition>(StringComparer.Ordinal)
        {
            { "MeadBase_Minor_bal", Base("MeadBase_Minor_bal", AlchemyBaseKind.Tiered, AlchemyTier.Minor, "Minor core/resistance/oil carrier.") },
            { "MeadBase_Medium_bal", Base("MeadBase_Medium_bal", AlchemyBaseKind.Tiered, AlchemyTier.Medium, "Medium core/resistance/oil carrier.") },
            { "MeadBase_Major_bal", Base("MeadBase_Major_bal", AlchemyBaseKind.Tiered, AlchemyTier.Major, "Major core/resistance/oil carrier.") },
            { "MeadBase_Tonic_bal", Base("MeadBase_Tonic_bal", AlchemyBaseKind.Special, AlchemyTier.None, "Special Tonic carrier.") },
            { "MeadBase_Draught_bal", Base("MeadBase_Draught_bal", AlchemyBaseKind.Special, AlchemyTier.None, "Boss Draught carrier.") },
            { "MeadBase_Flask_bal", Base("MeadBase_Flask_bal", AlchemyBaseKind.Special, AlchemyTier.None, "Special Flask carrier.") }
        };

        private static AlchemyBaseDefinition Base(string prefabId, AlchemyBaseKind kind, AlchemyTier tier, string tip)
        {
            return new AlchemyBaseDefinition { PrefabId = prefabId, Kind = kind, Tier = tier, Tip = tip };
        }

        /// <summary>
        /// A null or empty id returns false without reaching the dictionary, which would throw on a
        /// null key. A miss always leaves value null.
        /// </summary>
        internal static bool TryGet(string prefabId, out AlchemyBaseDefinition value)
        {
            value = null;
            return !string.IsNullOrEmpty(prefabId) && ByPrefab.TryGetValue(prefabId, out value);
        }

        /// <summary>
        /// This is plain ordinal equality with no catalog lookup, so an id the catalog doesn't know
        /// can still match. Two nulls count as equivalent.
        /// </summary>
        internal static bool AreEquivalent(string requiredPrefabId, string selectedPrefabId)
        {
            return string.Equals(requiredPrefabId, selectedPrefabId, StringComparison.Ordinal);
        }
    }
}
