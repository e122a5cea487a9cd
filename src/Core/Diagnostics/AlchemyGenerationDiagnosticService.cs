/*
 * Writes four tab-separated audit reports on generated alchemy content: template usage and shader
 * slots, per-item registration and failure state, formula readiness, and consumable status-effect
 * icons and policies. Write is the entry point. It returns on a null database, prepares the report
 * directory, then runs the audits in a fixed order, and it skips the template audit on headless
 * launches. Each audit reads the shared generation catalogs and asset-state collections, looks
 * items up in the database and the network scene, and builds one row per entry. Every text cell
 * passes through Safe, and each report file is overwritten on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Brivovel.Alchemy;
using Brivovel.Building;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Holds no state between calls. Every audit rebuilds its lookups from the catalogs, so a later
    /// Write reflects the current generation state.
    /// </summary>
    internal static class AlchemyGenerationDiagnosticService
    {
        internal static void Write(ObjectDB db)
        {
            if (db == null) return;
            // Runs before any audit so every report below has a directory to be written into.
            DiagnosticReportPaths.EnsureDirectory();
            // The template audit runs only on non-headless launches; the other three reports are
            // written in either case.
            if (!Launch.IsHeadless()) WriteTemplateAudit();
            WriteGeneratedItemAudit(db);
            WriteFormulaRuntimeAudit(db);
            WriteStatusIconAudit(db);
        }

        private static void WriteTemplateAudit()
        {
            // Counts how many generated definitions name each template id, using ordinal
            // case-sensitive keys, to fill GeneratedTargetCount. Definitions with a null or empty
            // template id are not counted.
            Dictionary<string, int> templateUseCounts = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (AlchemyGeneratedItemDefinition definition in AlchemyGeneratedPrefabCatalog.Definitions)
            {
                if (definition != null && !string.IsNullOrEmpty(definition.TemplateId))
                {
                    // A missing key leaves useCount at 0, so the first hit stores 1.
                    templateUseCounts.TryGetValue(definition.TemplateId, out int useCount);
                    templateUseCounts[definition.TemplateId] = useCount + 1;
                }
            }
            // Holds the template ids that fell back to runtime default metadata. The set drops
            // duplicates and empty entries, since only membership is reported.
            HashSet<string> fallbackTemplates = new HashSet<string>(StringComparer.Ordinal);
            foreach (string runtimeMetadataFallbackEntry in AlchemyGeneratedAssetState.RuntimeMetadataFallbackEntries)
            {
                if (!string.IsNullOrEmpty(runtimeMetadataFallbackEntry)) fallbackTemplates.Add(runtimeMetadataFallbackEntry);
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("TemplateId\tLoaded\tHasAuthoredAlchemyVisualTemplate\tRendererCount\tMaterialSlots\tPreparedShaderSlots\tFinalShaderSlots\tGeneratedTargetCount\tRuntimeDefaultMetadataUsed");
            // Rows follow the known template name list, not the counts above. A template id used
            // by definitions but absent from this list gets no row.
            foreach (string templateId in AlchemyVisualTemplateList.Names)
            {
                GameObject template = FindTemplate(templateId);
                int rendererCount = 0;
                int materialSlots = 0;
                int preparedShaderSlots = 0;
                int finalShaderSlots = 0;
                bool hasAuthoredTemplate = false;
                if (template != null)
                {
                    // Passing true includes inactive children, so a template whose parts are
                    // disabled still reports its authored component and renderers.
                    hasAuthoredTemplate = template.GetComponentInChildren<AlchemyVisualTemplate>(true) != null;
                    Renderer[] renderers = template.GetComponentsInChildren<Renderer>(true);
                    rendererCount = (renderers != null ? renderers.Length : 0);
                    if (renderers != null)
                    {
                        foreach (Renderer renderer in renderers)
                        {
                            if (renderer == null) continue;
                            // Slots are counted per renderer, including empty ones. For example,
                            // two renderers with 3 and 2 shared materials give MaterialSlots 5,
                            // even if one slot is null.
                            Material[] sharedMaterials = renderer.sharedMaterials;
                            if (sharedMaterials == null) continue;
                            materialSlots += sharedMaterials.Length;
                            foreach (Material material in sharedMaterials)
                            {
                                Shader shader = ((material != null) ? material.shader : null);
                                if (shader == null) continue;
                                // Matching is by exact shader name. Since the two names differ, a
                                // slot counts towards at most one of the two columns. Slots with
                                // other shaders count only in MaterialSlots.
                                if (string.Equals(shader.name, "NORLAZO/Alchemy/PreparedMead", StringComparison.Ordinal))
                                    preparedShaderSlots++;
                                if (string.Equals(shader.name, "NORLAZO/Alchemy/FinalProduct", StringComparison.Ordinal))
                                    finalShaderSlots++;
                            }
                        }
                    }
                }
                // A template used by no definition keeps the default 0.
                templateUseCounts.TryGetValue(templateId, out int useCount);
                // Column order must match the header line. Booleans are written through
                // bool.ToString as True or False.
                stringBuilder.Append(Safe(templateId)).Append('\t').Append(template != null).Append('\t').Append(hasAuthoredTemplate).Append('\t')
                    .Append(rendererCount)
                    .Append('\t')
                    .Append(materialSlots)
                    .Append('\t')
                    .Append(preparedShaderSlots)
                    .Append('\t')
                    .Append(finalShaderSlots)
                    .Append('\t')
                    .Append(useCount)
                    .Append('\t')
                    .Append(fallbackTemplates.Contains(templateId))
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyTemplateAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        private static void WriteGeneratedItemAudit(ObjectDB db)
        {
            // Copies the generation state into ordinal dictionaries keyed by prefab id, turning
            // null messages into empty strings. A later entry with the same key overwrites an
            // earlier one.
            Dictionary<string, string> failures = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> failureEntry in AlchemyGeneratedAssetState.FailureEntries)
                failures[failureEntry.Key] = failureEntry.Value ?? string.Empty;
            Dictionary<string, string> shaderFallbacks = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> visualShaderFallbackEntry in AlchemyGeneratedAssetState.VisualShaderFallbackEntries)
                shaderFallbacks[visualShaderFallbackEntry.Key] = visualShaderFallbackEntry.Value ?? string.Empty;
            Dictionary<string, string> iconFailures = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> iconFailureEntry in AlchemyGeneratedAssetState.IconFailureEntries)
                iconFailures[iconFailureEntry.Key] = iconFailureEntry.Value ?? string.Empty;
            Dictionary<string, string> missingTemplates = new Dictionary<string, string>(StringComparer.Ordinal);
            // Each missing-template entry maps a template id to the prefab ids that needed it.
            // Inverting this gives one template per prefab; if a prefab appears under several
            // templates, the last one enumerated wins.
            foreach (KeyValuePair<string, HashSet<string>> missingTemplateEntry in AlchemyGeneratedAssetState.MissingTemplateEntries)
            {
                if (missingTemplateEntry.Value == null) continue;
                foreach (string prefabId in missingTemplateEntry.Value)
                    if (!string.IsNullOrEmpty(prefabId)) missingTemplates[prefabId] = missingTemplateEntry.Key ?? string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("PrefabId\tKind\tFormulaId\tTemplateId\tTemplateLoaded\tObjectDBRegistered\tZNetSceneListRegistered\tZNetNamedRegistered\tItemDropPresent\tIconPresent\tIconName\tMissingTemplate\tGenerationFailure\tVisualShaderFallback\tIconFailure");
            // Produces one row per catalog definition, duplicates included. Only null definitions
            // are skipped.
            foreach (AlchemyGeneratedItemDefinition definition in AlchemyGeneratedPrefabCatalog.Definitions)
            {
                if (definition == null) continue;
                GameObject template = FindTemplate(definition.TemplateId);
                // An empty prefab id skips the database lookup, which leaves ObjectDBRegistered
                // False.
                GameObject itemPrefab = (string.IsNullOrEmpty(definition.PrefabId) ? null : db.GetItemPrefab(definition.PrefabId));
                ItemDrop itemDrop = ((itemPrefab != null) ? itemPrefab.GetComponent<ItemDrop>() : null);
                Sprite sprite = FirstIcon(itemDrop);
                // A null prefab id is looked up as an empty string because TryGetValue throws on a
                // null key. A miss leaves the value null, which Safe writes as an empty cell.
                missingTemplates.TryGetValue(definition.PrefabId ?? string.Empty, out string missingTemplate);
                failures.TryGetValue(definition.PrefabId ?? string.Empty, out string failure);
                shaderFallbacks.TryGetValue(definition.PrefabId ?? string.Empty, out string shaderFallback);
                iconFailures.TryGetValue(definition.PrefabId ?? string.Empty, out string iconFailure);
                // Registration is checked two ways: by scanning the scene's prefab list and by the
                // hashed named-prefab lookup. A prefab present in only one of them shows as
                // differing columns.
                bool sceneListRegistered = IsSceneListRegistered(ZNetScene.instance, definition.PrefabId);
                bool sceneNamedRegistered = IsSceneNamedRegistered(ZNetScene.instance, definition.PrefabId);
                stringBuilder.Append(Safe(definition.PrefabId)).Append('\t').Append(definition.Kind)
                    .Append('\t')
                    .Append(Safe(definition.FormulaId))
                    .Append('\t')
                    .Append(Safe(definition.TemplateId))
                    .Append('\t')
                    .Append(template != null)
                    .Append('\t')
                    .Append(itemPrefab != null)
                    .Append('\t')
                    .Append(sceneListRegistered)
                    .Append('\t')
                    .Append(sceneNamedRegistered)
                    .Append('\t')
                    .Append(itemDrop != null)
                    .Append('\t')
                    .Append(sprite != null)
                    .Append('\t')
                    .Append(Safe((sprite != null) ? sprite.name : string.Empty))
                    .Append('\t')
                    .Append(Safe(missingTemplate))
                    .Append('\t')
                    .Append(Safe(failure))
                    .Append('\t')
                    .Append(Safe(shaderFallback))
                    .Append('\t')
                    .Append(Safe(iconFailure))
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyGenerationAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        private static void WriteFormulaRuntimeAudit(ObjectDB db)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("FormulaId\tGroup\tTier\tBasePrefabId\tBasePresent\tCatalystPrefabId\tCatalystPresent\tRequiredReagents\tMissingRequiredReagents\tPreparedPrefabId\tPreparedPresent\tFinalStation\tFinalPrefabId\tFinalPresent\tFinalRouteCount\tReady");
            // Produces one row per formula. Ready is True only when the base, the catalyst, every
            // required reagent, the prepared output and the single finalization route's output all
            // exist as items.
            foreach (AlchemyFormulaDefinition formula in AlchemyFormulaCatalog.Formulas)
            {
                if (formula == null) continue;
                string baseId = ResolveFormulaBaseId(formula);
                string catalystId = ResolveFormulaCatalystId(formula);
                bool hasBase = HasItem(db, baseId);
                bool hasCatalyst = HasItem(db, catalystId);
                // Reagents are listed as "id xQuantity" joined with " | ", and missing ones by id
                // only. For example, A x2 and B x1 with B absent give "A x2 | B x1" and "B".
                StringBuilder requiredList = new StringBuilder();
                StringBuilder missingList = new StringBuilder();
                // Starts true, so a formula with a null or empty reagent array counts as having
                // all its reagents.
                bool reagentsPresent = true;
                AlchemyRequiredReagent[] requiredReagents = formula.RequiredReagents;
                if (requiredReagents != null)
                {
                    foreach (AlchemyRequiredReagent reagent in requiredReagents)
                    {
                        if (reagent == null || string.IsNullOrEmpty(reagent.PrefabId)) continue;
                        if (requiredList.Length > 0) requiredList.Append(" | ");
                        requiredList.Append(reagent.PrefabId).Append(" x").Append(reagent.Quantity);
                        if (!HasItem(db, reagent.PrefabId))
                        {
                            reagentsPresent = false;
                            if (missingList.Length > 0) missingList.Append(" | ");
                            missingList.Append(reagent.PrefabId);
                        }
                    }
                }
                bool hasPrepared = HasItem(db, formula.OutputPreparedPrefab);
                int routeCount = 0;
                string finalStation = string.Empty;
                string finalPrefabId = string.Empty;
                bool hasFinal = false;
                // Only routes that end at one of the four finalization stations count. The first
                // such route supplies the station and final prefab columns; later ones only raise
                // the count.
                foreach (ProductionConversionRoute route in ProductionConversionCatalog.GetRoutesForInput(formula.OutputPreparedPrefab))
                {
                    if (route == null || !IsAlchemyFinalizationStation(route.StationPrefabId)) continue;
                    routeCount++;
                    if (routeCount == 1)
                    {
                        finalStation = route.StationPrefabId ?? string.Empty;
                        finalPrefabId = route.OutputPrefabId ?? string.Empty;
                        hasFinal = HasItem(db, finalPrefabId);
                    }
                }
                // Zero finalization routes, or more than one, make the formula not ready even when
                // the first route's output exists.
                bool ready = hasBase && hasCatalyst && reagentsPresent && hasPrepared && routeCount == 1 && hasFinal;
                stringBuilder.Append(Safe(formula.Id)).Append('\t').Append(formula.Group)
                    .Append('\t')
                    .Append(formula.Tier)
                    .Append('\t')
                    .Append(Safe(baseId))
                    .Append('\t')
                    .Append(hasBase)
                    .Append('\t')
                    .Append(Safe(catalystId))
                    .Append('\t')
                    .Append(hasCatalyst)
                    .Append('\t')
                    .Append(Safe(requiredList.ToString()))
                    .Append('\t')
                    .Append(Safe(missingList.ToString()))
                    .Append('\t')
                    .Append(Safe(formula.OutputPreparedPrefab))
                    .Append('\t')
                    .Append(hasPrepared)
                    .Append('\t')
                    .Append(Safe(finalStation))
                    .Append('\t')
                    .Append(Safe(finalPrefabId))
                    .Append('\t')
                    .Append(hasFinal)
                    .Append('\t')
                    .Append(routeCount)
                    .Append('\t')
                    .Append(ready)
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyFormulaAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// An explicit base prefab wins. Otherwise the tier picks a fixed base id, and any other
        /// tier yields empty, which HasItem then reports as absent.
        /// </summary>
        private static string ResolveFormulaBaseId(AlchemyFormulaDefinition formula)
        {
            if (formula == null) return string.Empty;
            if (!string.IsNullOrEmpty(formula.RequiredBasePrefabId)) return formula.RequiredBasePrefabId;
            if (formula.Tier == AlchemyTier.Minor) return "MeadBase_Minor_bal";
            if (formula.Tier == AlchemyTier.Medium) return "MeadBase_Medium_bal";
            if (formula.Tier == AlchemyTier.Major) return "MeadBase_Major_bal";
            return string.Empty;
        }

        /// <summary>
        /// The group is checked first: the three fixed groups map to fixed catalysts without
        /// consulting ExactCatalystFormulaId. Other groups take the first exact-mode catalyst bound
        /// to this formula id, in AllPrefabIds order. No id or no match gives empty.
        /// </summary>
        private static string ResolveFormulaCatalystId(AlchemyFormulaDefinition formula)
        {
            if (formula == null) return string.Empty;
            if (formula.Group == AlchemyFormulaGroup.Core) return "VitalBinder_bal";
            if (formula.Group == AlchemyFormulaGroup.Resistance) return "ElementalExtract_bal";
            if (formula.Group == AlchemyFormulaGroup.Oil) return "Oil_bal";
            if (!string.IsNullOrEmpty(formula.ExactCatalystFormulaId))
            {
                foreach (string prefabId in AlchemyCatalystCatalog.AllPrefabIds)
                {
                    if (!AlchemyCatalystCatalog.TryGet(prefabId, out AlchemyCatalystDefinition catalyst) || catalyst == null) continue;
                    if (catalyst.Mode == CatalystMode.Exact && string.Equals(catalyst.ExactFormulaId, formula.ExactCatalystFormulaId, StringComparison.Ordinal))
                        return prefabId;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares ordinally and case-sensitively against four station ids; null never matches.
        /// </summary>
        private static bool IsAlchemyFinalizationStation(string stationPrefabId)
        {
            return string.Equals(stationPrefabId, "fermenter", StringComparison.Ordinal)
                || string.Equals(stationPrefabId, "AgingBarrel_bal", StringComparison.Ordinal)
                || string.Equals(stationPrefabId, "Boiler_bal", StringComparison.Ordinal)
                || string.Equals(stationPrefabId, "distillery_bal", StringComparison.Ordinal);
        }

        /// <summary>
        /// Scans the list linearly for an exact object name. A null scene, list or id counts as not
        /// registered.
        /// </summary>
        private static bool IsSceneListRegistered(ZNetScene scene, string prefabId)
        {
            if (scene == null || scene.m_prefabs == null || string.IsNullOrEmpty(prefabId)) return false;
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab != null && string.Equals(prefab.name, prefabId, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        private static bool IsSceneNamedRegistered(ZNetScene scene, string prefabId)
        {
            if (scene == null || scene.m_namedPrefabs == null || string.IsNullOrEmpty(prefabId)) return false;
            // A hash hit alone is not enough: the found prefab must also carry the same name, so a
            // different prefab stored under that hash reports False.
            return scene.m_namedPrefabs.TryGetValue(BrivovelHashCompat.StableHash(prefabId), out GameObject prefab) && prefab != null && string.Equals(prefab.name, prefabId, StringComparison.Ordinal);
        }

        /// <summary>
        /// An item counts as present only when the database returns a prefab that also has an
        /// ItemDrop component. Null or empty ids are never present.
        /// </summary>
        private static bool HasItem(ObjectDB db, string prefabId)
        {
            if (db == null || string.IsNullOrEmpty(prefabId)) return false;
            GameObject itemPrefab = db.GetItemPrefab(prefabId);
            return itemPrefab != null && itemPrefab.GetComponent<ItemDrop>() != null;
        }

        private static void WriteStatusIconAudit(ObjectDB db)
        {
            // Serves as the reference for flagging status effects whose icon is this very sprite
            // object.
            Sprite placeholderIcon = StatusEffectFactory.GetPlaceholderIcon();
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("ProductPrefabId\tObjectDBRegistered\tItemIconPresent\tItemIconName\tConsumeStatus\tStatusIconPresent\tStatusIconName\tUsesPlaceholder\tIconMatchesProduct\tExpectedCategory\tStatusCategory\tExpectedCooldownSeconds\tStatusCooldownSeconds\tCooldownIcon\tCategoryMatches\tCooldownMatches");
            // Gathers product ids in order, first from product definitions, then from the exact
            // tonic final prefabs. The shared seen set keeps only the first occurrence of each id,
            // so no product gets two rows.
            List<string> productIds = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (AlchemyGeneratedItemDefinition definition in AlchemyGeneratedPrefabCatalog.Definitions)
            {
                if (definition == null || !definition.IsProduct || string.IsNullOrEmpty(definition.PrefabId) || !seen.Add(definition.PrefabId))
                    continue;
                productIds.Add(definition.PrefabId);
            }
            foreach (string prefabId in AlchemyProductEffectFactory.GetExactTonicFinalPrefabIds())
            {
                if (!string.IsNullOrEmpty(prefabId) && seen.Add(prefabId))
                    productIds.Add(prefabId);
            }
            for (int j = 0; j < productIds.Count; j++)
            {
                string productId = productIds[j];
                // The filters above leave only non-empty ids here, so no emptiness check precedes
                // the lookup.
                GameObject itemPrefab = db.GetItemPrefab(productId);
                ItemDrop itemDrop = ((itemPrefab != null) ? itemPrefab.GetComponent<ItemDrop>() : null);
                Sprite itemIcon = FirstIcon(itemDrop);
                // Walks the item chain with a null check at each level. Any missing link leaves no
                // consume status, so the status columns come out empty or False.
                StatusEffect statusEffect = ((itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null) ? itemDrop.m_itemData.m_shared.m_consumeStatusEffect : null);
                Sprite statusIcon = ((statusEffect != null) ? statusEffect.m_icon : null);
                // Without an expected policy, both match columns are False whatever the status
                // effect holds.
                bool hasPolicy = AlchemyProductEffectFactory.TryGetExpectedConsumablePolicy(productId, out string expectedCategory, out float expectedCooldownSeconds);
                string statusCategory = ((statusEffect != null) ? statusEffect.m_category : string.Empty);
                float statusCooldown = ((statusEffect != null) ? statusEffect.m_cooldown : 0f);
                bool categoryMatches = hasPolicy && statusEffect != null && string.Equals(statusCategory, expectedCategory, StringComparison.Ordinal);
                // Cooldowns are compared with Mathf.Approximately, so tiny float rounding
                // differences still count as a match.
                bool cooldownMatches = hasPolicy && statusEffect != null && Mathf.Approximately(statusCooldown, expectedCooldownSeconds);
                // The icon columns compare object references, not names, so a different sprite
                // with the same name is neither the placeholder nor a match. Cooldowns print with
                // up to three decimals in invariant culture: 300 gives 300, 2.5 gives 2.5.
                stringBuilder.Append(Safe(productId)).Append('\t').Append(itemPrefab != null)
                    .Append('\t')
                    .Append(itemIcon != null)
                    .Append('\t')
                    .Append(Safe((itemIcon != null) ? itemIcon.name : string.Empty))
                    .Append('\t')
                    .Append(Safe((statusEffect != null) ? statusEffect.name : string.Empty))
                    .Append('\t')
                    .Append(statusIcon != null)
                    .Append('\t')
                    .Append(Safe((statusIcon != null) ? statusIcon.name : string.Empty))
                    .Append('\t')
                    .Append(statusIcon != null && placeholderIcon != null && (object)statusIcon == (object)placeholderIcon)
                    .Append('\t')
                    .Append(itemIcon != null && statusIcon != null && (object)itemIcon == (object)statusIcon)
                    .Append('\t')
                    .Append(Safe(hasPolicy ? expectedCategory : string.Empty))
                    .Append('\t')
                    .Append(Safe(statusCategory))
                    .Append('\t')
                    .Append(hasPolicy ? expectedCooldownSeconds.ToString("0.###", CultureInfo.InvariantCulture) : string.Empty)
                    .Append('\t')
                    .Append((statusEffect != null) ? statusCooldown.ToString("0.###", CultureInfo.InvariantCulture) : string.Empty)
                    .Append('\t')
                    .Append(statusEffect != null && statusEffect.m_cooldownIcon)
                    .Append('\t')
                    .Append(categoryMatches)
                    .Append('\t')
                    .Append(cooldownMatches)
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyStatusIconAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Internal so other code can resolve a template by name. Returns the first registered
        /// template whose object name equals the id ordinally, or null on an empty id or no match.
        /// </summary>
        internal static GameObject FindTemplate(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            for (int i = 0; i < AssetRegistry.AlchemyVisualTemplates.Count; i++)
            {
                GameObject template = AssetRegistry.AlchemyVisualTemplates[i];
                if (template != null && string.Equals(template.name, id, StringComparison.Ordinal))
                    return template;
            }
            return null;
        }

        /// <summary>
        /// Uses only the first icon of the item's shared data. A null at any level, or an empty
        /// array, gives null.
        /// </summary>
        private static Sprite FirstIcon(ItemDrop drop)
        {
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return null;
            Sprite[] icons = drop.m_itemData.m_shared.m_icons;
            return (icons != null && icons.Length != 0) ? icons[0] : null;
        }

        /// <summary>
        /// Replaces embedded tabs, carriage returns and newlines with spaces so a cell cannot add
        /// columns or rows. Null becomes an empty cell.
        /// </summary>
        private static string Safe(string value)
        {
            return (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
