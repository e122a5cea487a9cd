/*
 * Data model for brewing: reagent definitions, formula requirements, the AlchemyVector that sums
 * reagent contributions, and the AlchemyMixResult that AlchemyBrewTransaction acts on. A reagent
 * adds essence, affinity, stability and volatility into a vector, scaled by its capped quantity.
 * Formulas hold minimums and maximums named for those same totals. Constructors turn null strings
 * and arrays into empty values.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
    internal sealed class AlchemyReagentDefinition
    {
        internal string PrefabId = string.Empty;
        internal EssenceType Essence = EssenceType.None;
        internal int EssenceValue = 0;
        internal AffinityType Affinity = AffinityType.None;
        internal int AffinityValue = 0;
        internal int Stability = 0;
        internal int Volatility = 0;
        // Max units in one brew; 0 = no cap.
        internal int MaxEffectiveQuantity = 0;

        // Returns how many items of this reagent actually count.
        internal int EffectiveQuantity(int requested)
        {
            if (requested <= 0) return 0;
            // Examples: cap 3 and 5 requested gives 3; cap 0 and 5 requested gives 5; zero or
            // negative requests give 0 whatever the cap.
            return MaxEffectiveQuantity > 0 ? Math.Min(requested, MaxEffectiveQuantity) : requested;
        }
    }

    internal sealed class AlchemyRequiredReagent
    {
        internal readonly string PrefabId;
        internal readonly int Quantity;

        /// <summary>
        /// A required quantity of zero or less becomes 1, and a null prefab id becomes empty.
        /// </summary>
        internal AlchemyRequiredReagent(string prefabId, int quantity)
        {
            PrefabId = prefabId ?? String.Empty;
            Quantity = Math.Max(1, quantity);
        }
    }

    internal sealed class AlchemyFormulaDefinition
    {
        internal readonly string Id;
        internal readonly AlchemyFormulaGroup Group;
        internal readonly AlchemyTier Tier;
        internal readonly string ExactCatalystFormulaId;
        internal readonly string RequiredBasePrefabId;
        internal readonly string OutputPreparedPrefab;
        internal readonly string DisplayName;
        internal readonly EssenceType PrimaryEssence;
        internal readonly int PrimaryEssenceMin;
        internal readonly EssenceType SecondaryEssence;
        internal readonly int SecondaryEssenceMin;
        internal readonly AffinityType PrimaryAffinity;
        internal readonly int PrimaryAffinityMin;
        internal readonly AffinityType SecondaryAffinity;
        internal readonly int SecondaryAffinityMin;
        internal readonly int StabilityMin;
        internal readonly int VolatilityMin;
        internal readonly int StabilityMax;
        internal readonly int VolatilityMax;
        internal readonly int Priority;
        internal readonly int MinDistinctReagents;
        internal readonly AlchemyRequiredReagent[] RequiredReagents;

        /// <summary>
        /// Omitted arguments leave essence and affinity types at None with zero minimums; the two
        /// maximums default to -1 and are stored unchanged.
        /// </summary>
        internal AlchemyFormulaDefinition(
            string id,
            AlchemyFormulaGroup group,
            AlchemyTier tier,
            string outputPreparedPrefab,
            string displayName,
            string exactCatalystFormulaId = "",
            string requiredBasePrefabId = "",
            EssenceType primaryEssence = EssenceType.None,
            int primaryEssenceMin = 0,
            EssenceType secondaryEssence = EssenceType.None,
            int secondaryEssenceMin = 0,
            AffinityType primaryAffinity = AffinityType.None,
            int primaryAffinityMin = 0,
            AffinityType secondaryAffinity = AffinityType.None,
            int secondaryAffinityMin = 0,
            int stabilityMin = 0,
            int volatilityMin = 0,
            int stabilityMax = -1,
            int volatilityMax = -1,
            int priority = 0,
            int minDistinctReagents = 0,
            AlchemyRequiredReagent[] requiredReagents = null)
        {
            Id = id ?? String.Empty;
            Group = group;
            Tier = tier;
            ExactCatalystFormulaId = exactCatalystFormulaId ?? String.Empty;
            RequiredBasePrefabId = requiredBasePrefabId ?? String.Empty;
            OutputPreparedPrefab = outputPreparedPrefab ?? String.Empty;
            DisplayName = displayName ?? String.Empty;
            PrimaryEssence = primaryEssence;
            PrimaryEssenceMin = primaryEssenceMin;
            SecondaryEssence = secondaryEssence;
            SecondaryEssenceMin = secondaryEssenceMin;
            PrimaryAffinity = primaryAffinity;
            PrimaryAffinityMin = primaryAffinityMin;
            SecondaryAffinity = secondaryAffinity;
            SecondaryAffinityMin = secondaryAffinityMin;
            StabilityMin = stabilityMin;
            VolatilityMin = volatilityMin;
            StabilityMax = stabilityMax;
            VolatilityMax = volatilityMax;
            Priority = priority;
            // A negative minimum count of distinct reagents is clamped to 0.
            MinDistinctReagents = Math.Max(0, minDistinctReagents);
            // A null array becomes an empty one, so RequiredReagents is never null.
            RequiredReagents = requiredReagents ?? new AlchemyRequiredReagent[0];
        }
    }

    /// <summary>
    /// Running totals of reagent contributions; a type with no entry reads as 0 through Get, and
    /// None always reads as 0.
    /// </summary>
    internal sealed class AlchemyVector
    {
        internal readonly Dictionary<EssenceType, int> Essence = new Dictionary<EssenceType, int>();
        internal readonly Dictionary<AffinityType, int> Affinity = new Dictionary<AffinityType, int>();
        internal int Stability = 0;
        internal int Volatility = 0;
        internal bool HasUnknownContribution = false;

        internal int Get(EssenceType type)
        {
            int value;
            return type != EssenceType.None && Essence.TryGetValue(type, out value) ? value : 0;
        }

        internal int Get(AffinityType type)
        {
            int value;
            return type != AffinityType.None && Affinity.TryGetValue(type, out value) ? value : 0;
        }

        /// <summary>
        /// Essence and affinity keys are only written for a non-None type with a non-zero value;
        /// stability and volatility are always added. Values may be negative. Example: essence
        /// value 2, cap 3, quantity 5 gives 3 effective units and adds 6 to that essence.
        /// </summary>
        internal void Add(AlchemyReagentDefinition reagent, int quantity)
        {
            if (reagent == null) return;
            int eq = reagent.EffectiveQuantity(quantity);
            if (eq <= 0) return;
            if (reagent.Essence != EssenceType.None && reagent.EssenceValue != 0)
                Essence[reagent.Essence] = Get(reagent.Essence) + reagent.EssenceValue * eq;
            if (reagent.Affinity != AffinityType.None && reagent.AffinityValue != 0)
                Affinity[reagent.Affinity] = Get(reagent.Affinity) + reagent.AffinityValue * eq;
            Stability += reagent.Stability * eq;
            Volatility += reagent.Volatility * eq;
        }
    }

    /// <summary>
    /// Defaults describe a failed mix with empty strings. Brewing requires Success plus a non-empty
    /// PreparedPrefab, and reagent trimming also needs FormulaId.
    /// </summary>
    internal sealed class AlchemyMixResult
    {
        internal bool Success = false;
        internal string FormulaId = String.Empty;
        internal string PreparedPrefab = String.Empty;
        internal string DisplayName = String.Empty;
        internal AlchemyFormulaGroup Group = AlchemyFormulaGroup.None;
        internal AlchemyTier Tier = AlchemyTier.None;
        internal AlchemyVector Vector = new AlchemyVector();
        internal string FailureReason = String.Empty;
    }
}
