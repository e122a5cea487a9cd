/*
 * Builds a fixed catalog of generated alchemy item definitions once, during static initialization,
 * and indexes it by prefab id. Twelve hand-listed carriers come first. Then each formula from
 * AlchemyFormulaCatalog adds a prepared item, plus one product for each conversion route that
 * takes that prepared item as input at one of four named stations. Each definition pairs a prefab
 * id with a template id chosen from the formula's group, tier, id text or required base, and
 * derives its name and description tokens from the prefab id. When prefab ids repeat, the first
 * entry in build order wins.
 */
using System;
using System.Collections.Generic;
using Brivovel.Building;

namespace Brivovel.Alchemy
{
    internal static class AlchemyGeneratedPrefabCatalog
    {
        /// <summary>
        /// Static initializers run in textual order, so this must stay above ByPrefab. If the two
        /// were swapped, BuildIndex would receive null and return an empty index.
        /// </summary>
        private static readonly AlchemyGeneratedItemDefinition[] DefinitionsInternal = BuildDefinitions();
        private static readonly Dictionary<string, AlchemyGeneratedItemDefinition> ByPrefab = BuildIndex(DefinitionsInternal);

        /// <summary>
        /// Returns the shared array itself rather than a copy, so an element change made by one
        /// caller is seen by every other caller.
        /// </summary>
        internal static AlchemyGeneratedItemDefinition[] Definitions { get { return DefinitionsInternal; } }

        /// <summary>
        /// A null or empty id returns false with definition set to null. Matching is ordinal and
        /// case-sensitive.
        /// </summary>
        internal static bool TryGet(string prefabId, out AlchemyGeneratedItemDefinition definition)
        {
            definition = null;
            return !string.IsNullOrEmpty(prefabId) && ByPrefab.TryGetValue(prefabId, out definition);
        }

        /// <summary>
        /// Applies the same checks as TryGet but does not fetch the definition.
        /// </summary>
        internal static bool IsGenerated(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && ByPrefab.ContainsKey(prefabId);
        }

        private static AlchemyGeneratedItemDefinition[] BuildDefinitions()
        {
            List<AlchemyGeneratedItemDefinition> result = new List<AlchemyGeneratedItemDefinition>();
            // Carriers are added before any formula item, so their prefab ids take precedence over
            // a formula output with the same id.
            AddCarrier(result, "RawMeadBase_Minor_bal", "AlchemyTemplate_RawMeadBase_Minor_bal", AlchemyGeneratedItemKind.RawCarrier);
            AddCarrier(result, "RawMeadBase_Medium_bal", "AlchemyTemplate_RawMeadBase_Medium_bal", AlchemyGeneratedItemKind.RawCarrier);
            AddCarrier(result, "RawMeadBase_Major_bal", "AlchemyTemplate_RawMeadBase_Major_bal", AlchemyGeneratedItemKind.RawCarrier);
            AddCarrier(result, "RawMeadBase_Tonic_bal", "AlchemyTemplate_RawMeadBase_Tonic_bal", AlchemyGeneratedItemKind.RawCarrier);
            AddCarrier(result, "RawMeadBase_Draught_bal", "AlchemyTemplate_RawMeadBase_Draught_bal", AlchemyGeneratedItemKind.RawCarrier);
            AddCarrier(result, "RawMeadBase_Flask_bal", "AlchemyTemplate_RawMeadBase_Flask_bal", AlchemyGeneratedItemKind.RawCarrier);
            AddCarrier(result, "MeadBase_Minor_bal", "AlchemyTemplate_MeadLevel_Minor_bal", AlchemyGeneratedItemKind.MeadCarrier);
            AddCarrier(result, "MeadBase_Medium_bal", "AlchemyTemplate_MeadLevel_Medium_bal", AlchemyGeneratedItemKind.MeadCarrier);
            AddCarrier(result, "MeadBase_Major_bal", "AlchemyTemplate_MeadLevel_Major_bal", AlchemyGeneratedItemKind.MeadCarrier);
            AddCarrier(result, "MeadBase_Tonic_bal", "AlchemyTemplate_MeadLevel_Tonic_bal", AlchemyGeneratedItemKind.MeadCarrier);
            AddCarrier(result, "MeadBase_Draught_bal", "AlchemyTemplate_MeadLevel_Draught_bal", AlchemyGeneratedItemKind.MeadCarrier);
            AddCarrier(result, "MeadBase_Flask_bal", "AlchemyTemplate_MeadLevel_Flask_bal", AlchemyGeneratedItemKind.MeadCarrier);

            // Formula order matters: if two formulas name the same output prefab, the first
            // formula's definition is the one kept.
            for (int i = 0; i < AlchemyFormulaCatalog.Formulas.Length; i++)
            {
                AlchemyFormulaDefinition formula = AlchemyFormulaCatalog.Formulas[i];
                if (formula == null || string.IsNullOrEmpty(formula.OutputPreparedPrefab))
                    continue;
                // Formulas on the tonic base get no prepared or product entries here.
                if (UsesExactTonicPipeline(formula))
                    continue;
                // The template can be empty when the formula's group and base match no branch.
                // AddUnique then drops the item, and its products are dropped in the same way
                // because both resolvers branch identically.
                AddFormulaItem(result, formula.OutputPreparedPrefab, ResolvePreparedTemplate(formula), AlchemyGeneratedItemKind.Prepared, formula);
                // Only routes whose input is this prepared prefab are visited. A route output
                // already in the list is not replaced.
                foreach (ProductionConversionRoute route in ProductionConversionCatalog.GetRoutesForInput(formula.OutputPreparedPrefab))
                {
                    if (route == null || string.IsNullOrEmpty(route.OutputPrefabId))
                        continue;
                    if (!IsAlchemyFinalizationStation(route.StationPrefabId))
                        continue;
                    AddFormulaItem(result, route.OutputPrefabId, ResolveProductTemplate(formula), AlchemyGeneratedItemKind.Product, formula);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive, so a station id only counts if its spelling
        /// and case match exactly.
        /// </summary>
        private static bool IsAlchemyFinalizationStation(string stationPrefabId)
        {
            return string.Equals(stationPrefabId, "fermenter", StringComparison.Ordinal) ||
                string.Equals(stationPrefabId, "AgingBarrel_bal", StringComparison.Ordinal) ||
                string.Equals(stationPrefabId, "Boiler_bal", StringComparison.Ordinal) ||
                string.Equals(stationPrefabId, "distillery_bal", StringComparison.Ordinal);
        }

        /// <summary>
        /// Carriers leave Formula at its default and set FormulaId to an empty string, which marks
        /// them as formula-free.
        /// </summary>
        private static void AddCarrier(List<AlchemyGeneratedItemDefinition> result, string prefabId, string templateId, AlchemyGeneratedItemKind kind)
        {
            AddUnique(result, new AlchemyGeneratedItemDefinition
            {
                PrefabId = prefabId,
                TemplateId = templateId,
                Kind = kind,
                FormulaId = string.Empty,
                NameToken = Token(prefabId),
                DescriptionToken = Token(prefabId) + "_description"
            });
        }

        private static void AddFormulaItem(List<AlchemyGeneratedItemDefinition> result, string prefabId, string templateId, AlchemyGeneratedItemKind kind, AlchemyFormulaDefinition formula)
        {
            // For example, prefab "MeadBase_Minor_bal" yields NameToken "$tag_meadbase_minor_bal"
            // and DescriptionToken "$tag_meadbase_minor_bal_description".
            AddUnique(result, new AlchemyGeneratedItemDefinition
            {
                PrefabId = prefabId,
                TemplateId = templateId,
                Kind = kind,
                Formula = formula,
                FormulaId = formula != null ? formula.Id : string.Empty,
                NameToken = Token(prefabId),
                DescriptionToken = Token(prefabId) + "_description"
            });
        }

        /// <summary>
        /// Candidates with an empty prefab or template id are silently discarded. The linear scan
        /// keeps the first definition for each prefab id and ignores later ones.
        /// </summary>
        private static void AddUnique(List<AlchemyGeneratedItemDefinition> result, AlchemyGeneratedItemDefinition candidate)
        {
            if (candidate == null || string.IsNullOrEmpty(candidate.PrefabId) || string.IsNullOrEmpty(candidate.TemplateId)) return;
            for (int i = 0; i < result.Count; i++)
                if (string.Equals(result[i].PrefabId, candidate.PrefabId, StringComparison.Ordinal)) return;
            result.Add(candidate);
        }

        /// <summary>
        /// A null prefab id produces just "$tag_". Lowercasing uses the invariant culture, so
        /// tokens are the same on every locale.
        /// </summary>
        private static string Token(string prefabId) { return "$tag_" + (prefabId ?? string.Empty).ToLowerInvariant(); }

        /// <summary>
        /// The group checks run before the base checks, so a Resistance or Core formula on a
        /// draught base still gets its group template. Oil treats every tier other than Minor and
        /// Medium as Strong.
        /// </summary>
        private static string ResolvePreparedTemplate(AlchemyFormulaDefinition formula)
        {
            if (formula == null) return string.Empty;
            if (formula.Group == AlchemyFormulaGroup.Oil)
            {
                if (formula.Tier == AlchemyTier.Minor) return "AlchemyTemplate_PreparedBase_Oil_Weak_bal";
                if (formula.Tier == AlchemyTier.Medium) return "AlchemyTemplate_PreparedBase_Oil_Standard_bal";
                return "AlchemyTemplate_PreparedBase_Oil_Strong_bal";
            }
            if (formula.Group == AlchemyFormulaGroup.Resistance)
                return Tiered(formula.Tier, "AlchemyTemplate_PreparedBase_Resistance_Minor_bal", "AlchemyTemplate_PreparedBase_Resistance_Medium_bal", "AlchemyTemplate_PreparedBase_Resistance_Major_bal");
            // Any formula id that contains "lingering" in any letter case switches Core formulas
            // to the lingering templates. For example, "Core_Lingering_Heal" at Medium gives the
            // Lingering Medium template.
            if (formula.Group == AlchemyFormulaGroup.Core)
                return !string.IsNullOrEmpty(formula.Id) && formula.Id.IndexOf("lingering", StringComparison.OrdinalIgnoreCase) >= 0
                    ? Tiered(formula.Tier, "AlchemyTemplate_PreparedBase_Lingering_Minor_bal", "AlchemyTemplate_PreparedBase_Lingering_Medium_bal", "AlchemyTemplate_PreparedBase_Lingering_Major_bal")
                    : Tiered(formula.Tier, "AlchemyTemplate_PreparedBase_Core_Minor_bal", "AlchemyTemplate_PreparedBase_Core_Medium_bal", "AlchemyTemplate_PreparedBase_Core_Major_bal");
            // This is reached only by formulas outside the Oil, Resistance and Core groups. Any
            // other base falls through to an empty string, which keeps the formula out of the
            // catalog.
            if (string.Equals(formula.RequiredBasePrefabId, "MeadBase_Draught_bal", StringComparison.Ordinal)) return "AlchemyTemplate_PreparedBase_Draught_bal";
            if (string.Equals(formula.RequiredBasePrefabId, "MeadBase_Flask_bal", StringComparison.Ordinal)) return "AlchemyTemplate_PreparedBase_Flask_bal";
            return string.Empty;
        }

        /// <summary>
        /// This check is also reachable from outside the class, so other code can identify the
        /// formulas this catalog skips.
        /// </summary>
        internal static bool UsesExactTonicPipeline(AlchemyFormulaDefinition formula)
        {
            return formula != null && string.Equals(formula.RequiredBasePrefabId, "MeadBase_Tonic_bal", StringComparison.Ordinal);
        }

        /// <summary>
        /// Branches exactly like ResolvePreparedTemplate with product templates, so a formula's
        /// product template is empty exactly when its prepared template is.
        /// </summary>
        private static string ResolveProductTemplate(AlchemyFormulaDefinition formula)
        {
            if (formula == null) return string.Empty;
            if (formula.Group == AlchemyFormulaGroup.Oil)
            {
                if (formula.Tier == AlchemyTier.Minor) return "AlchemyTemplate_Product_Oil_Weak_bal";
                if (formula.Tier == AlchemyTier.Medium) return "AlchemyTemplate_Product_Oil_Standard_bal";
                return "AlchemyTemplate_Product_Oil_Strong_bal";
            }
            if (formula.Group == AlchemyFormulaGroup.Resistance)
                return Tiered(formula.Tier, "AlchemyTemplate_Product_Resistance_Minor_bal", "AlchemyTemplate_Product_Resistance_Medium_bal", "AlchemyTemplate_Product_Resistance_Major_bal");
            if (formula.Group == AlchemyFormulaGroup.Core)
                return !string.IsNullOrEmpty(formula.Id) && formula.Id.IndexOf("lingering", StringComparison.OrdinalIgnoreCase) >= 0
                    ? Tiered(formula.Tier, "AlchemyTemplate_Product_Lingering_Minor_bal", "AlchemyTemplate_Product_Lingering_Medium_bal", "AlchemyTemplate_Product_Lingering_Major_bal")
                    : Tiered(formula.Tier, "AlchemyTemplate_Product_Core_Minor_bal", "AlchemyTemplate_Product_Core_Medium_bal", "AlchemyTemplate_Product_Core_Major_bal");
            if (string.Equals(formula.RequiredBasePrefabId, "MeadBase_Draught_bal", StringComparison.Ordinal)) return "AlchemyTemplate_Product_Draught_bal";
            if (string.Equals(formula.RequiredBasePrefabId, "MeadBase_Flask_bal", StringComparison.Ordinal)) return "AlchemyTemplate_Product_Flask_bal";
            return string.Empty;
        }

        /// <summary>
        /// Any tier that is neither Minor nor Medium, including values beyond the three named ones,
        /// maps to the major template.
        /// </summary>
        private static string Tiered(AlchemyTier tier, string minor, string medium, string major)
        {
            if (tier == AlchemyTier.Minor) return minor;
            if (tier == AlchemyTier.Medium) return medium;
            return major;
        }

        /// <summary>
        /// Keys are ordinal and case-sensitive, which matches the comparisons used in AddUnique and
        /// TryGet. Null definitions, empty ids and repeated ids are skipped, keeping the first
        /// occurrence, and a null array yields an empty index.
        /// </summary>
        private static Dictionary<string, AlchemyGeneratedItemDefinition> BuildIndex(AlchemyGeneratedItemDefinition[] definitions)
        {
            Dictionary<string, AlchemyGeneratedItemDefinition> result = new Dictionary<string, AlchemyGeneratedItemDefinition>(StringComparer.Ordinal);
            if (definitions == null) return result;
            for (int i = 0; i < definitions.Length; i++)
            {
                AlchemyGeneratedItemDefinition definition = definitions[i];
                if (definition != null && !string.IsNullOrEmpty(definition.PrefabId) && !result.ContainsKey(definition.PrefabId)) result.Add(definition.PrefabId, definition);
            }
            return result;
        }
    }
}
