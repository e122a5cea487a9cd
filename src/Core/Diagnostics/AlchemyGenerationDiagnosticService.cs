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
    internal static class AlchemyGenerationDiagnosticService
    {
        /// <summary>
        /// Writes the four alchemy TSV reports. There is no try/catch, so an exception in one audit
        /// stops every audit after it.
        /// </summary>
        internal static void Write(ObjectDB db)
        {
            // A null database writes nothing at all, not even the directory.
            if (db == null) return;
            // Must run before any write, because each File.WriteAllText below needs the folder to
            // exist.
            DiagnosticReportPaths.EnsureDirectory();
            // Headless runs skip only the visual-template audit, so no template TSV is written
            // there. The other three audits still run.
            if (!Launch.IsHeadless()) WriteTemplateAudit();
            WriteGeneratedItemAudit(db);
            WriteFormulaRuntimeAudit(db);
            WriteStatusIconAudit(db);
        }

        /// <summary>
        /// Writes one row per name in AlchemyVisualTemplateList.Names. A TemplateId used by
        /// definitions but not in that list is counted yet never printed.
        /// </summary>
        private static void WriteTemplateAudit()
        {
            // Counts how many generated definitions point at each template id. Matching is
            // ordinal, so ids that differ only in case are kept apart.
            Dictionary<string, int> description = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (AlchemyGeneratedItemDefinition alchemyGeneratedItemDefinition in AlchemyGeneratedPrefabCatalog.Definitions)
            {
                if (alchemyGeneratedItemDefinition != null && !string.IsNullOrEmpty(alchemyGeneratedItemDefinition.TemplateId))
                {
                    // A missing key leaves value at 0, so the first hit stores 1.
                    description.TryGetValue(alchemyGeneratedItemDefinition.TemplateId, out int value);
                    description[alchemyGeneratedItemDefinition.TemplateId] = value + 1;
                }
            }
            HashSet<string> hashSet = new HashSet<string>(StringComparer.Ordinal);
            foreach (string runtimeMetadataFallbackEntry in AlchemyGeneratedAssetState.RuntimeMetadataFallbackEntries)
            {
                if (!string.IsNullOrEmpty(runtimeMetadataFallbackEntry)) hashSet.Add(runtimeMetadataFallbackEntry);
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("TemplateId\tLoaded\tHasAuthoredAlchemyVisualTemplate\tRendererCount\tMaterialSlots\tPreparedShaderSlots\tFinalShaderSlots\tGeneratedTargetCount\tRuntimeDefaultMetadataUsed");
            foreach (string text in AlchemyVisualTemplateList.Names)
            {
                GameObject gameObject = FindTemplate(text);
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                int num4 = 0;
                bool flag = false;
                if (gameObject != null)
                {
                    flag = gameObject.GetComponentInChildren<AlchemyVisualTemplate>(true) != null;
                    // Passing true also collects renderers on inactive children.
                    Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>(true);
                    num = (componentsInChildren != null ? componentsInChildren.Length : 0);
                    if (componentsInChildren != null)
                    {
                        foreach (Renderer renderer in componentsInChildren)
                        {
                            if (renderer == null) continue;
                            Material[] sharedMaterials = renderer.sharedMaterials;
                            if (sharedMaterials == null) continue;
                            // MaterialSlots includes null slots, but the shader columns below skip
                            // them. For example, a renderer with 3 slots, one null and one
                            // PreparedMead, adds 3 to MaterialSlots and 1 to PreparedShaderSlots.
                            num2 += sharedMaterials.Length;
                            foreach (Material material in sharedMaterials)
                            {
                                Shader shader = ((material != null) ? material.shader : null);
                                if (shader == null) continue;
                                if (string.Equals(shader.name, "NORLAZO/Alchemy/PreparedMead", StringComparison.Ordinal))
                                    num3++;
                                if (string.Equals(shader.name, "NORLAZO/Alchemy/FinalProduct", StringComparison.Ordinal))
                                    num4++;
                            }
                        }
                    }
                }
                description.TryGetValue(text, out int value);
                stringBuilder.Append(Safe(text)).Append('\t').Append(gameObject != null).Append('\t').Append(flag).Append('\t')
                    .Append(num)
                    .Append('\t')
                    .Append(num2)
                    .Append('\t')
                    .Append(num3)
                    .Append('\t')
                    .Append(num4)
                    .Append('\t')
                    .Append(value)
                    .Append('\t')
                    .Append(hashSet.Contains(text))
                    .AppendLine();
            }
            // Encoding.UTF8 makes File.WriteAllText emit a byte-order mark at the start of the
            // file.
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyTemplateAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Writes one row per generated definition. Each state table below is keyed by PrefabId,
        /// and a later duplicate key overwrites an earlier one.
        /// </summary>
        private static void WriteGeneratedItemAudit(ObjectDB db)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> failureEntry in AlchemyGeneratedAssetState.FailureEntries)
                dictionary[failureEntry.Key] = failureEntry.Value ?? string.Empty;
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> visualShaderFallbackEntry in AlchemyGeneratedAssetState.VisualShaderFallbackEntries)
                dictionary2[visualShaderFallbackEntry.Key] = visualShaderFallbackEntry.Value ?? string.Empty;
            Dictionary<string, string> dictionary3 = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> iconFailureEntry in AlchemyGeneratedAssetState.IconFailureEntries)
                dictionary3[iconFailureEntry.Key] = iconFailureEntry.Value ?? string.Empty;
            // MissingTemplateEntries maps template id to a set of prefab ids. This inverts it to
            // prefab id to template id. If a prefab sits under two templates, whichever is
            // enumerated last wins.
            Dictionary<string, string> dictionary4 = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, HashSet<string>> missingTemplateEntry in AlchemyGeneratedAssetState.MissingTemplateEntries)
            {
                if (missingTemplateEntry.Value == null) continue;
                foreach (string item in missingTemplateEntry.Value)
                    if (!string.IsNullOrEmpty(item)) dictionary4[item] = missingTemplateEntry.Key ?? string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("PrefabId\tKind\tFormulaId\tTemplateId\tTemplateLoaded\tObjectDBRegistered\tZNetSceneListRegistered\tZNetNamedRegistered\tItemDropPresent\tIconPresent\tIconName\tMissingTemplate\tGenerationFailure\tVisualShaderFallback\tIconFailure");
            foreach (AlchemyGeneratedItemDefinition alchemyGeneratedItemDefinition in AlchemyGeneratedPrefabCatalog.Definitions)
            {
                if (alchemyGeneratedItemDefinition == null) continue;
                GameObject gameObject = FindTemplate(alchemyGeneratedItemDefinition.TemplateId);
                GameObject itemPrefab = (string.IsNullOrEmpty(alchemyGeneratedItemDefinition.PrefabId) ? null : db.GetItemPrefab(alchemyGeneratedItemDefinition.PrefabId));
                ItemDrop itemDrop = ((itemPrefab != null) ? itemPrefab.GetComponent<ItemDrop>() : null);
                Sprite sprite = FirstIcon(itemDrop);
                // A null PrefabId is looked up as the empty string.
                dictionary4.TryGetValue(alchemyGeneratedItemDefinition.PrefabId ?? string.Empty, out string value);
                dictionary.TryGetValue(alchemyGeneratedItemDefinition.PrefabId ?? string.Empty, out string value2);
                dictionary2.TryGetValue(alchemyGeneratedItemDefinition.PrefabId ?? string.Empty, out string value3);
                dictionary3.TryGetValue(alchemyGeneratedItemDefinition.PrefabId ?? string.Empty, out string value4);
                // ZNetScene.instance may be null here, for example before a scene exists. Both
                // scene flags then report false.
                bool flag = IsSceneListRegistered(ZNetScene.instance, alchemyGeneratedItemDefinition.PrefabId);
                bool flag2 = IsSceneNamedRegistered(ZNetScene.instance, alchemyGeneratedItemDefinition.PrefabId);
                stringBuilder.Append(Safe(alchemyGeneratedItemDefinition.PrefabId)).Append('\t').Append(alchemyGeneratedItemDefinition.Kind)
                    .Append('\t')
                    .Append(Safe(alchemyGeneratedItemDefinition.FormulaId))
                    .Append('\t')
                    .Append(Safe(alchemyGeneratedItemDefinition.TemplateId))
                    .Append('\t')
                    .Append(gameObject != null)
                    .Append('\t')
                    .Append(itemPrefab != null)
                    .Append('\t')
                    .Append(flag)
                    .Append('\t')
                    .Append(flag2)
                    .Append('\t')
                    .Append(itemDrop != null)
                    .Append('\t')
                    .Append(sprite != null)
                    .Append('\t')
                    .Append(Safe((sprite != null) ? sprite.name : string.Empty))
                    .Append('\t')
                    .Append(Safe(value))
                    .Append('\t')
                    .Append(Safe(value2))
                    .Append('\t')
                    .Append(Safe(value3))
                    .Append('\t')
                    .Append(Safe(value4))
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyGenerationAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Ready is true only when base, catalyst, every listed reagent and the prepared output are
        /// item prefabs with an ItemDrop, and exactly one finalization route leads to a present
        /// output.
        /// </summary>
        private static void WriteFormulaRuntimeAudit(ObjectDB db)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("FormulaId\tGroup\tTier\tBasePrefabId\tBasePresent\tCatalystPrefabId\tCatalystPresent\tRequiredReagents\tMissingRequiredReagents\tPreparedPrefabId\tPreparedPresent\tFinalStation\tFinalPrefabId\tFinalPresent\tFinalRouteCount\tReady");
            foreach (AlchemyFormulaDefinition alchemyFormulaDefinition in AlchemyFormulaCatalog.Formulas)
            {
                if (alchemyFormulaDefinition == null) continue;
                string text = ResolveFormulaBaseId(alchemyFormulaDefinition);
                string text2 = ResolveFormulaCatalystId(alchemyFormulaDefinition);
                bool flag = HasItem(db, text);
                bool flag2 = HasItem(db, text2);
                StringBuilder stringBuilder2 = new StringBuilder();
                StringBuilder stringBuilder3 = new StringBuilder();
                // Stays true when RequiredReagents is null or holds only blank entries, so an
                // empty reagent list never blocks readiness.
                bool flag3 = true;
                AlchemyRequiredReagent[] requiredReagents = alchemyFormulaDefinition.RequiredReagents;
                if (requiredReagents != null)
                {
                    foreach (AlchemyRequiredReagent alchemyRequiredReagent in requiredReagents)
                    {
                        if (alchemyRequiredReagent == null || string.IsNullOrEmpty(alchemyRequiredReagent.PrefabId)) continue;
                        if (stringBuilder2.Length > 0) stringBuilder2.Append(" | ");
                        // Builds text like "A x2 | B x1". If B is missing, the missing column
                        // reads "B".
                        stringBuilder2.Append(alchemyRequiredReagent.PrefabId).Append(" x").Append(alchemyRequiredReagent.Quantity);
                        if (!HasItem(db, alchemyRequiredReagent.PrefabId))
                        {
                            flag3 = false;
                            if (stringBuilder3.Length > 0) stringBuilder3.Append(" | ");
                            stringBuilder3.Append(alchemyRequiredReagent.PrefabId);
                        }
                    }
                }
                bool flag4 = HasItem(db, alchemyFormulaDefinition.OutputPreparedPrefab);
                int num = 0;
                string text3 = string.Empty;
                string text4 = string.Empty;
                bool flag5 = false;
                foreach (ProductionConversionRoute routesForInput in ProductionConversionCatalog.GetRoutesForInput(alchemyFormulaDefinition.OutputPreparedPrefab))
                {
                    if (routesForInput == null || !IsAlchemyFinalizationStation(routesForInput.StationPrefabId)) continue;
                    num++;
                    // With several routes, only the first one's station, output and presence are
                    // shown. FinalRouteCount still counts them all, and Ready turns false.
                    if (num == 1)
                    {
                        text3 = routesForInput.StationPrefabId ?? string.Empty;
                        text4 = routesForInput.OutputPrefabId ?? string.Empty;
                        flag5 = HasItem(db, text4);
                    }
                }
                bool flag6 = flag && flag2 && flag3 && flag4 && num == 1 && flag5;
                stringBuilder.Append(Safe(alchemyFormulaDefinition.Id)).Append('\t').Append(alchemyFormulaDefinition.Group)
                    .Append('\t')
                    .Append(alchemyFormulaDefinition.Tier)
                    .Append('\t')
                    .Append(Safe(text))
                    .Append('\t')
                    .Append(flag)
                    .Append('\t')
                    .Append(Safe(text2))
                    .Append('\t')
                    .Append(flag2)
                    .Append('\t')
                    .Append(Safe(stringBuilder2.ToString()))
                    .Append('\t')
                    .Append(Safe(stringBuilder3.ToString()))
                    .Append('\t')
                    .Append(Safe(alchemyFormulaDefinition.OutputPreparedPrefab))
                    .Append('\t')
                    .Append(flag4)
                    .Append('\t')
                    .Append(Safe(text3))
                    .Append('\t')
                    .Append(Safe(text4))
                    .Append('\t')
                    .Append(flag5)
                    .Append('\t')
                    .Append(num)
                    .Append('\t')
                    .Append(flag6)
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyFormulaAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// An explicit RequiredBasePrefabId wins. Otherwise the tier picks a default base. Any
        /// other tier yields an empty id, which HasItem reports as absent.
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
        /// The group check comes first, so Core, Resistance and Oil formulas never consult
        /// ExactCatalystFormulaId. For exact catalysts, the first match in AllPrefabIds order is
        /// returned.
        /// </summary>
        private static string ResolveFormulaCatalystId(AlchemyFormulaDefinition formula)
        {
            if (formula == null) return string.Empty;
            if (formula.Group == AlchemyFormulaGroup.Core) return "VitalBinder_bal";
            if (formula.Group == AlchemyFormulaGroup.Resistance) return "ElementalExtract_bal";
            if (formula.Group == AlchemyFormulaGroup.Oil) return "Oil_bal";
            if (!string.IsNullOrEmpty(formula.ExactCatalystFormulaId))
            {
                foreach (string allPrefabId in AlchemyCatalystCatalog.AllPrefabIds)
                {
                    if (!AlchemyCatalystCatalog.TryGet(allPrefabId, out AlchemyCatalystDefinition item) || item == null) continue;
                    if (item.Mode == CatalystMode.Exact && string.Equals(item.ExactFormulaId, formula.ExactCatalystFormulaId, StringComparison.Ordinal))
                        return allPrefabId;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Ordinal comparison, so a station id with different casing is not treated as a
        /// finalization station.
        /// </summary>
        private static bool IsAlchemyFinalizationStation(string stationPrefabId)
        {
            return string.Equals(stationPrefabId, "fermenter", StringComparison.Ordinal)
                || string.Equals(stationPrefabId, "AgingBarrel_bal", StringComparison.Ordinal)
                || string.Equals(stationPrefabId, "Boiler_bal", StringComparison.Ordinal)
                || string.Equals(stationPrefabId, "distillery_bal", StringComparison.Ordinal);
        }

        private static bool IsSceneListRegistered(ZNetScene scene, string prefabId)
        {
            if (scene == null || scene.m_prefabs == null || string.IsNullOrEmpty(prefabId)) return false;
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject gameObject = scene.m_prefabs[i];
                if (gameObject != null && string.Equals(gameObject.name, prefabId, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Requires both a hash hit and an exact name match, so a colliding or renamed entry
        /// reports false even when the list check passes.
        /// </summary>
        private static bool IsSceneNamedRegistered(ZNetScene scene, string prefabId)
        {
            if (scene == null || scene.m_namedPrefabs == null || string.IsNullOrEmpty(prefabId)) return false;
            return scene.m_namedPrefabs.TryGetValue(BrivovelHashCompat.StableHash(prefabId), out GameObject value) && value != null && string.Equals(value.name, prefabId, StringComparison.Ordinal);
        }

        /// <summary>
        /// A prefab registered without an ItemDrop component counts as absent.
        /// </summary>
        private static bool HasItem(ObjectDB db, string prefabId)
        {
            if (db == null || string.IsNullOrEmpty(prefabId)) return false;
            GameObject itemPrefab = db.GetItemPrefab(prefabId);
            return itemPrefab != null && itemPrefab.GetComponent<ItemDrop>() != null;
        }

        /// <summary>
        /// Rows cover products from the catalog in catalog order, then exact tonic finals not
        /// already listed. The shared set drops duplicates across both sources.
        /// </summary>
        private static void WriteStatusIconAudit(ObjectDB db)
        {
            Sprite placeholderIcon = StatusEffectFactory.GetPlaceholderIcon();
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("ProductPrefabId\tObjectDBRegistered\tItemIconPresent\tItemIconName\tConsumeStatus\tStatusIconPresent\tStatusIconName\tUsesPlaceholder\tIconMatchesProduct\tExpectedCategory\tStatusCategory\tExpectedCooldownSeconds\tStatusCooldownSeconds\tCooldownIcon\tCategoryMatches\tCooldownMatches");
            List<string> list = new List<string>();
            HashSet<string> hashSet = new HashSet<string>(StringComparer.Ordinal);
            foreach (AlchemyGeneratedItemDefinition alchemyGeneratedItemDefinition in AlchemyGeneratedPrefabCatalog.Definitions)
            {
                if (alchemyGeneratedItemDefinition == null || !alchemyGeneratedItemDefinition.IsProduct || string.IsNullOrEmpty(alchemyGeneratedItemDefinition.PrefabId) || !hashSet.Add(alchemyGeneratedItemDefinition.PrefabId))
                    continue;
                list.Add(alchemyGeneratedItemDefinition.PrefabId);
            }
            foreach (string text in AlchemyProductEffectFactory.GetExactTonicFinalPrefabIds())
            {
                if (!string.IsNullOrEmpty(text) && hashSet.Add(text))
                    list.Add(text);
            }
            for (int j = 0; j < list.Count; j++)
            {
                string text2 = list[j];
                // db is non-null here because Write returns early on null.
                GameObject itemPrefab = db.GetItemPrefab(text2);
                ItemDrop itemDrop = ((itemPrefab != null) ? itemPrefab.GetComponent<ItemDrop>() : null);
                Sprite sprite = FirstIcon(itemDrop);
                StatusEffect statusEffect = ((itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null) ? itemDrop.m_itemData.m_shared.m_consumeStatusEffect : null);
                Sprite sprite2 = ((statusEffect != null) ? statusEffect.m_icon : null);
                bool flag = AlchemyProductEffectFactory.TryGetExpectedConsumablePolicy(text2, out string expectedCategory, out float expectedCooldownSeconds);
                string text3 = ((statusEffect != null) ? statusEffect.m_category : string.Empty);
                float num2 = ((statusEffect != null) ? statusEffect.m_cooldown : 0f);
                bool flag2 = flag && statusEffect != null && string.Equals(text3, expectedCategory, StringComparison.Ordinal);
                // Mathf.Approximately tolerates float rounding, so 12.5 stored as 12.500001 still
                // matches. With no expected policy, both match columns are false.
                bool flag3 = flag && statusEffect != null && Mathf.Approximately(num2, expectedCooldownSeconds);
                stringBuilder.Append(Safe(text2)).Append('\t').Append(itemPrefab != null)
                    .Append('\t')
                    .Append(sprite != null)
                    .Append('\t')
                    .Append(Safe((sprite != null) ? sprite.name : string.Empty))
                    .Append('\t')
                    .Append(Safe((statusEffect != null) ? statusEffect.name : string.Empty))
                    .Append('\t')
                    .Append(sprite2 != null)
                    .Append('\t')
                    .Append(Safe((sprite2 != null) ? sprite2.name : string.Empty))
                    .Append('\t')
                    .Append(sprite2 != null && placeholderIcon != null && (object)sprite2 == (object)placeholderIcon)
                    .Append('\t')
                    .Append(sprite != null && sprite2 != null && (object)sprite == (object)sprite2)
                    .Append('\t')
                    .Append(Safe(flag ? expectedCategory : string.Empty))
                    .Append('\t')
                    .Append(Safe(text3))
                    .Append('\t')
                    .Append(flag ? expectedCooldownSeconds.ToString("0.###", CultureInfo.InvariantCulture) : string.Empty)
                    .Append('\t')
                    .Append((statusEffect != null) ? num2.ToString("0.###", CultureInfo.InvariantCulture) : string.Empty)
                    .Append('\t')
                    .Append(statusEffect != null && statusEffect.m_cooldownIcon)
                    .Append('\t')
                    .Append(flag2)
                    .Append('\t')
                    .Append(flag3)
                    .AppendLine();
            }
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_AlchemyStatusIconAudit.tsv"), stringBuilder.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Linear search by exact ordinal name; the first match wins when names repeat.
        /// </summary>
        internal static GameObject FindTemplate(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            for (int i = 0; i < AssetRegistry.AlchemyVisualTemplates.Count; i++)
            {
                GameObject gameObject = AssetRegistry.AlchemyVisualTemplates[i];
                if (gameObject != null && string.Equals(gameObject.name, id, StringComparison.Ordinal))
                    return gameObject;
            }
            return null;
        }

        /// <summary>
        /// Only the first icon is reported; further entries in m_icons are ignored.
        /// </summary>
        private static Sprite FirstIcon(ItemDrop drop)
        {
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return null;
            Sprite[] icons = drop.m_itemData.m_shared.m_icons;
            return (icons != null && icons.Length != 0) ? icons[0] : null;
        }

        /// <summary>
        /// Null becomes empty, and tabs and line breaks become spaces, so each value stays in its
        /// own column and each record on one line.
        /// </summary>
        private static string Safe(string value)
        {
            return (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
