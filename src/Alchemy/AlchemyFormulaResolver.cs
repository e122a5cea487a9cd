/*
 * Turns a selection of base, catalyst and reagents into a formula result. Resolve checks the base
 * and catalyst against their catalogs and the base-kind and catalyst-group pairing, sums reagent
 * contributions into an AlchemyVector, then scans the formula catalog for entries of the
 * catalyst's group and base tier that pass Matches. The winner has the highest Priority, then the
 * highest specificity score. Other helpers build vectors for display, where unknown reagents can
 * be left out, and turn vector values into qualitative hints for each group and tier.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
    internal static class AlchemyFormulaResolver
    {
        /// <summary>
        /// Running total for one reagent prefab; Known stays true only if every selection of that
        /// prefab is known.
        /// </summary>
        private sealed class ReagentAggregate
        {
            internal AlchemyReagentDefinition Definition;
            internal int Quantity;
            internal bool Known;
        }

        /// <summary>
        /// Checks run in order: base present, catalyst present, catalog lookups, pairing. Each
        /// failure returns at once with FailureReason set and Success left unset.
        /// </summary>
        internal static AlchemyMixResult Resolve(Player player,
            AlchemySelection baseSelection,
            AlchemySelection catalystSelection,
            IList<AlchemySelection> reagents)
        {
            AlchemyMixResult result = new AlchemyMixResult();
            if (baseSelection == null || baseSelection.Item == null)
            {
                result.FailureReason = "Missing Mead Base.";
                return result;
            }
            if (catalystSelection == null || catalystSelection.Item == null)
            {
                result.FailureReason = "Missing Catalyst.";
                return result;
            }

            AlchemyBaseDefinition baseDefinition;
            AlchemyCatalystDefinition catalystDefinition;
            if (!AlchemyBaseCatalog.TryGet(baseSelection.PrefabId, out baseDefinition))
            {
                result.FailureReason = "Invalid Mead Base.";
                return result;
            }
            if (!AlchemyCatalystCatalog.TryGet(catalystSelection.PrefabId, out catalystDefinition))
            {
                result.FailureReason = "Invalid Catalyst.";
                return result;
            }
            // A Special base accepts only a Tonic catalyst, and a Tiered base never does.
            if (baseDefinition.Kind == AlchemyBaseKind.Special &&
                catalystDefinition.Group != AlchemyFormulaGroup.Tonic)
            {
                result.FailureReason = "Tonic Mead requires an exact Tonic Catalyst.";
                return result;
            }
            if (baseDefinition.Kind == AlchemyBaseKind.Tiered &&
                catalystDefinition.Group == AlchemyFormulaGroup.Tonic)
            {
                result.FailureReason = "Tonic Catalysts require Tonic Mead.";
                return result;
            }

            // Set before matching, so a failed result still carries group, tier and vector.
            result.Group = catalystDefinition.Group;
            result.Tier = baseDefinition.Tier;
            // Matching counts every reagent, known or not.
            BuildVector(player, reagents, result.Vector, false);
            Dictionary<string, int> reagentCounts = BuildReagentCounts(reagents);
            AlchemyFormulaDefinition best = null;
            // Starting at int.MinValue is harmless because the first match always wins through the
            // best == null test.
            int bestPriority = int.MinValue;
            int bestSpecificity = int.MinValue;
            for (int i = 0; i < AlchemyFormulaCatalog.Formulas.Length; i++)
            {
                AlchemyFormulaDefinition formula = AlchemyFormulaCatalog.Formulas[i];
                if (formula == null || formula.Group != catalystDefinition.Group)
                    continue;
                // Tonic formulas match any tier; all other groups need the base's tier.
                if (formula.Group != AlchemyFormulaGroup.Tonic &&
                    formula.Tier != baseDefinition.Tier) continue;
                // A required base is compared by catalog equivalence, not by exact prefab id.
                if (!string.IsNullOrEmpty(formula.RequiredBasePrefabId) &&
                    !AlchemyBaseCatalog.AreEquivalent(formula.RequiredBasePrefabId,
                        baseSelection.PrefabId))
                    continue;
                // An exact Catalyst always resolves to its one canonical recipe.
                if (catalystDefinition.Mode == CatalystMode.Exact &&
                    !string.Equals(formula.ExactCatalystFormulaId, catalystDefinition.ExactFormulaId, StringComparison.Ordinal))
                    continue;
                if (!Matches(formula, result.Vector, reagentCounts)) continue;
                int specificity = GetSpecificity(formula);
                // Comparisons are strict, so when priority and specificity both tie the earlier
                // catalog entry wins.
                if (best == null || formula.Priority > bestPriority ||
                    (formula.Priority == bestPriority && specificity > bestSpecificity))
                {
                    best = formula;
                    bestPriority = formula.Priority;
                    bestSpecificity = specificity;
                }
            }

            if (best != null)
            {
                result.Success = true;
                result.FormulaId = best.Id;
                result.PreparedPrefab = best.OutputPreparedPrefab;
                result.DisplayName = best.DisplayName;
                result.FailureReason = string.Empty;
            }
            else
            {
                result.FailureReason = "I can't seem to mix those.";
            }
            return result;
        }

        internal static AlchemyVector BuildVector(Player player, IList<AlchemySelection> reagents)
        {
            AlchemyVector vector = new AlchemyVector();
            BuildVector(player, reagents, vector, false);
            return vector;
        }

        /// <summary>
        /// Unknown reagents are left out of the totals, but the unknown flag is still set.
        /// </summary>
        internal static AlchemyVector BuildVisibleVector(Player player, IList<AlchemySelection> reagents)
        {
            AlchemyVector vector = new AlchemyVector();
            BuildVector(player, reagents, vector, true);
            return vector;
        }

        /// <summary>
        /// First pass groups selections by prefab, skipping nulls, non-positive quantities and
        /// prefabs missing from the reagent catalog; second pass adds each prefab once with its
        /// total quantity. Knowledge is checked per player.
        /// </summary>
        private static void BuildVector(Player player, IList<AlchemySelection> reagents, AlchemyVector vector, bool knownOnly)
        {
            if (vector == null || reagents == null) return;
            Dictionary<string, ReagentAggregate> aggregates =
                new Dictionary<string, ReagentAggregate>(StringComparer.Ordinal);
            for (int i = 0; i < reagents.Count; i++)
            {
                AlchemySelection selection = reagents[i];
                if (selection == null || selection.Item == null ||
                    selection.Quantity <= 0)
                    continue;
                string prefab = selection.PrefabId;
                AlchemyReagentDefinition definition;
                if (!AlchemyReagentCatalog.TryGet(prefab, out definition))
                    continue;
                bool known = AlchemyKnowledgeStore.IsReagentKnown(player, prefab);
                ReagentAggregate aggregate;
                if (!aggregates.TryGetValue(prefab, out aggregate))
                {
                    aggregate = new ReagentAggregate
                    {
                        Definition = definition,
                        Quantity = 0,
                        Known = known
                    };
                    aggregates.Add(prefab, aggregate);
                }
                aggregate.Quantity += selection.Quantity;
                // One unknown selection marks the whole prefab unknown.
                aggregate.Known = aggregate.Known && known;
            }

            foreach (KeyValuePair<string, ReagentAggregate> pair in aggregates)
            {
                ReagentAggregate aggregate = pair.Value;
                if (aggregate == null || aggregate.Definition == null)
                    continue;
                if (!aggregate.Known)
                {
                    // The flag is set in both modes; only knownOnly drops the contribution.
                    vector.HasUnknownContribution = true;
                    if (knownOnly)
                        continue;
                }
                vector.Add(aggregate.Definition, aggregate.Quantity);
            }
        }

        /// <summary>
        /// Essence and affinity slots set to None are not checked. Minimums always apply, a
        /// negative maximum means no upper bound, and distinct-reagent and required-reagent checks
        /// use the summed counts. Null or empty requirement entries are ignored.
        /// </summary>
        private static bool Matches(AlchemyFormulaDefinition formula, AlchemyVector vector,
            Dictionary<string, int> reagentCounts)
        {
            if (formula.PrimaryEssence != EssenceType.None &&
                vector.Get(formula.PrimaryEssence) < formula.PrimaryEssenceMin)
                return false;
            if (formula.SecondaryEssence != EssenceType.None &&
                vector.Get(formula.SecondaryEssence) < formula.SecondaryEssenceMin)
                return false;
            if (formula.PrimaryAffinity != AffinityType.None &&
                vector.Get(formula.PrimaryAffinity) < formula.PrimaryAffinityMin)
                return false;
            if (formula.SecondaryAffinity != AffinityType.None &&
                vector.Get(formula.SecondaryAffinity) < formula.SecondaryAffinityMin)
                return false;
            if (vector.Stability < formula.StabilityMin ||
                vector.Volatility < formula.VolatilityMin)
                return false;
            if (formula.StabilityMax >= 0 && vector.Stability > formula.StabilityMax)
                return false;
            if (formula.VolatilityMax >= 0 && vector.Volatility > formula.VolatilityMax)
                return false;
            if (formula.MinDistinctReagents > 0 && (reagentCounts == null || reagentCounts.Count < formula.MinDistinctReagents))
                return false;
            if (formula.RequiredReagents != null)
                for (int i = 0; i < formula.RequiredReagents.Length; i++)
                {
                    AlchemyRequiredReagent requirement = formula.RequiredReagents[i];
                    if (requirement == null || string.IsNullOrEmpty(requirement.PrefabId))
                        continue;
                    int quantity;
                    if (reagentCounts == null ||
                        !reagentCounts.TryGetValue(requirement.PrefabId, out quantity) ||
                        quantity < requirement.Quantity)
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Uses the same filter as BuildVector and also skips empty prefab ids; selections of one
        /// prefab with quantities 2 and 3 give a count of 5.
        /// </summary>
        private static Dictionary<string, int> BuildReagentCounts(IList<AlchemySelection> reagents)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
            if (reagents == null) return counts;
            for (int i = 0; i < reagents.Count; i++)
            {
                AlchemySelection selection = reagents[i];
                if (selection == null || selection.Item == null || selection.Quantity <= 0 || string.IsNullOrEmpty(selection.PrefabId))
                    continue;
                AlchemyReagentDefinition definition;
                if (!AlchemyReagentCatalog.TryGet(selection.PrefabId, out definition))
                    continue;
                int current;
                counts.TryGetValue(selection.PrefabId, out current);
                counts[selection.PrefabId] = current + selection.Quantity;
            }
            return counts;
        }

        /// <summary>
        /// Weights: exact catalyst 16, each named essence or affinity 4, each required distinct
        /// reagent 2, each required reagent entry 3, each positive minimum 2, each bounded maximum
        /// 1. A primary essence, two required reagents and StabilityMin 1 score 4 + 6 + 2 = 12.
        /// </summary>
        private static int GetSpecificity(AlchemyFormulaDefinition formula)
        {
            int value = 0;
            if (!string.IsNullOrEmpty(formula.ExactCatalystFormulaId))
                value += 16;
            if (formula.PrimaryEssence != EssenceType.None) value += 4;
            if (formula.SecondaryEssence != EssenceType.None) value += 4;
            if (formula.PrimaryAffinity != AffinityType.None) value += 4;
            if (formula.SecondaryAffinity != AffinityType.None) value += 4;
            value += formula.MinDistinctReagents * 2;
            if (formula.RequiredReagents != null)
                value += formula.RequiredReagents.Length * 3;
            if (formula.StabilityMin > 0) value += 2;
            if (formula.VolatilityMin > 0) value += 2;
            if (formula.StabilityMax >= 0) value += 1;
            if (formula.VolatilityMax >= 0) value += 1;
            return value;
        }

        /// <summary>
        /// With no target, the label only reflects presence. Otherwise the ratio picks a band;
        /// current 4 with target 6 gives 0.667, which is "Weak".
        /// </summary>
        internal static string Qualitative(int current, int target)
        {
            if (target <= 0) return current > 0 ? "Present" : "Not required";
            float ratio = (float)current / (float)target;
            if (ratio < 0.40f) return "Very weak";
            if (ratio < 0.70f) return "Weak";
            if (ratio < 1.00f) return "Promising";
            return "Sufficient";
        }

        internal static void GetGuidance(AlchemyFormulaGroup group, AlchemyTier tier,
            AlchemyVector vector, out string primary, out string support)
        {
            primary = string.Empty;
            support = string.Empty;
            // Major asks for 9 and 6, Medium for 6 and 4, any other tier for 3 and 2.
            int target = tier == AlchemyTier.Major ? 9 : (tier == AlchemyTier.Medium ? 6 : 3);
            int secondaryTarget = tier == AlchemyTier.Major ? 6 : (tier == AlchemyTier.Medium ? 4 : 2);
            if (group == AlchemyFormulaGroup.Core)
            {
                // Core guidance uses the strongest of the three essences.
                int value = Math.Max(vector.Get(EssenceType.Vitality),
                    Math.Max(vector.Get(EssenceType.Endurance),
                    vector.Get(EssenceType.Arcane)));
                primary = "Essence: " + Qualitative(value, target);
            }
            else if (group == AlchemyFormulaGroup.Resistance)
            {
                // Resistance compares the strongest affinity with the main target and stability
                // with the secondary one.
                primary = "Affinity: " + Qualitative(MaxAffinity(vector), target);
                support = "Stability: " + Qualitative(vector.Stability, secondaryTarget);
            }
            else if (group == AlchemyFormulaGroup.Oil)
            {
                primary = "Affinity: " + Qualitative(MaxAffinity(vector), target);
                support = "Volatility: " + Qualitative(vector.Volatility, secondaryTarget);
            }
            else if (group == AlchemyFormulaGroup.Tonic)
                primary = "Exact reagent balance required.";
        }

        /// <summary>
        /// Strongest of the five affinities.
        /// </summary>
        private static int MaxAffinity(AlchemyVector vector)
        {
            return Math.Max(vector.Get(AffinityType.Fire),
                Math.Max(vector.Get(AffinityType.Frost),
                Math.Max(vector.Get(AffinityType.Poison),
                Math.Max(vector.Get(AffinityType.Lightning), vector.Get(AffinityType.Spirit)))));
        }
    }
}
