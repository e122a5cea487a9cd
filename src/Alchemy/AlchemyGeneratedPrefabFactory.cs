using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Alchemy
{
    /// <summary>
    /// Builds the generated alchemy items of AlchemyGeneratedPrefabCatalog from their loaded
    /// presentation templates, registers them in the scene, tints them and gives them icons.
    /// </summary>
    internal static class AlchemyGeneratedPrefabFactory
    {
        private static readonly Dictionary<string, GameObject> Items = new Dictionary<string, GameObject>(StringComparer.Ordinal);
        private static readonly List<UnityEngine.Object> OwnedIconAssets = new List<UnityEngine.Object>();
        private static readonly MethodInfo MemberClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>True once the generated items have been built for the loaded ObjectDB.</summary>
        internal static bool IsBuilt { get; private set; }

        /// <summary>
        /// Builds the generated items on the first call that finds an ObjectDB, then adds every
        /// built item to the scene's prefab list and, when named is set, to its named look-up. A
        /// hash owned by another object is left alone with a warning.
        /// </summary>
        internal static void EnsureSceneRegistration(ZNetScene scene, bool named)
        {
            if (scene == null || scene.m_prefabs == null) return;
            if (!IsBuilt) Build(ObjectDB.instance);

            Dictionary<int, GameObject> indexed = new Dictionary<int, GameObject>();
            foreach (GameObject existing in scene.m_prefabs)
            {
                if (existing == null) continue;
                int h = BrivovelHashCompat.StableHash(existing.name);
                if (!indexed.ContainsKey(h)) indexed.Add(h, existing);
            }

            foreach (GameObject item in Items.Values)
            {
                if (item == null) continue;
                int hash = BrivovelHashCompat.StableHash(item.name);
                GameObject current;
                if (indexed.TryGetValue(hash, out current) && current != item)
                {
                    ModLog.WarningOnce("alchemy-scene:" + item.name, "[Alchemy] Network collision: " + item.name);
                    continue;
                }
                if (!indexed.ContainsKey(hash)) { scene.m_prefabs.Add(item); indexed.Add(hash, item); }
                if (named && scene.m_namedPrefabs != null && !scene.m_namedPrefabs.ContainsKey(hash)) scene.m_namedPrefabs.Add(hash, item);
            }
        }

        /// <summary>
        /// Gives each built item without an icon a runtime-rendered one. Nothing is rendered on a
        /// headless instance.
        /// </summary>
        internal static void ScheduleRuntimeIcons(ObjectDB db)
        {
            if (db == null || !IsBuilt || Launch.IsHeadless()) return;
            foreach (KeyValuePair<string, GameObject> entry in Items)
            {
                ItemDrop drop = entry.Value != null ? entry.Value.GetComponent<ItemDrop>() : null;
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                Sprite[] icons = drop.m_itemData.m_shared.m_icons;
                if (icons != null && icons.Length > 0 && icons[0] != null) continue;
                Sprite sprite = AlchemyRuntimeIconFactory.TryCreate(entry.Value, entry.Key, OwnedIconAssets);
                if (sprite == null) continue;
                drop.m_itemData.m_shared.m_icons = new[] { sprite };
                AlchemyGeneratedAssetState.ClearIconFailure(entry.Key);
            }
        }

        /// <summary>
        /// Tints the hierarchy under root with the colours of the item's formula: the primary
        /// essence (or affinity) and, when present, the secondary one. False when the id is not a
        /// generated item or root carries no AlchemyVisualTemplate.
        /// </summary>
        internal static bool ReapplyGeneratedVisualState(GameObject root, string prefabId)
        {
            AlchemyGeneratedItemDefinition definition;
            if (root == null || !AlchemyGeneratedPrefabCatalog.TryGet(prefabId, out definition) || definition == null) return false;
            AlchemyVisualTemplate visual = root.GetComponentInChildren<AlchemyVisualTemplate>(true);
            if (visual == null) return false;

            AlchemyFormulaDefinition formula = definition.Formula;
            AlchemyVisualEffect primary = AlchemyVisualEffect.None;
            AlchemyVisualEffect secondary = AlchemyVisualEffect.None;
            if (formula != null)
            {
                primary = formula.PrimaryEssence != EssenceType.None ? Effect(formula.PrimaryEssence) : Effect(formula.PrimaryAffinity);
                secondary = formula.SecondaryEssence != EssenceType.None ? Effect(formula.SecondaryEssence) : Effect(formula.SecondaryAffinity);
            }
            bool dual = secondary != AlchemyVisualEffect.None;
            visual.ApplyToHierarchy(root, definition.IsProduct, AlchemyVisualPalette.Get(primary), AlchemyVisualPalette.Get(dual ? secondary : primary), dual);
            return true;
        }

        /// <summary>
        /// Clones each definition's template under its prefab id, names it, sets a baked icon when
        /// one was loaded and adds it to the ObjectDB. Missing templates and failures are recorded
        /// in AlchemyGeneratedAssetState.
        /// </summary>
        internal static void Build(ObjectDB db)
        {
            if (db == null || db.m_items == null || db.m_items.Count == 0 || Launch.PrefabContainer == null) return;
            List<GameObject> built = new List<GameObject>();
            AlchemyGeneratedItemDefinition[] definitions = AlchemyGeneratedPrefabCatalog.Definitions;
            for (int i = 0; i < definitions.Length; i++)
            {
                AlchemyGeneratedItemDefinition definition = definitions[i];
                if (definition == null || string.IsNullOrEmpty(definition.PrefabId) || Items.ContainsKey(definition.PrefabId)) continue;
                GameObject template = AlchemyGenerationDiagnosticService.FindTemplate(definition.TemplateId);
                if (template == null)
                {
                    AlchemyGeneratedAssetState.RecordMissingTemplate(definition.TemplateId, definition.PrefabId);
                    continue;
                }
                GameObject item = null;
                try
                {
                    if (template.GetComponent<ItemDrop>() == null) throw new InvalidOperationException("Template " + definition.TemplateId + " has no ItemDrop.");
                    item = PrefabCloneService.Clone(template, definition.PrefabId, true, true);
                    if (item == null) throw new InvalidOperationException("Prefab container is not ready.");
                    if (item.GetComponentInChildren<AlchemyVisualTemplate>(true) == null)
                    {
                        item.AddComponent<AlchemyVisualTemplate>();
                        AlchemyGeneratedAssetState.RecordRuntimeMetadataFallback(definition.TemplateId);
                    }
                    ItemDrop drop = item.GetComponent<ItemDrop>();
                    drop.m_itemData = template.GetComponent<ItemDrop>().m_itemData.Clone();
                    drop.m_itemData.m_dropPrefab = item;
                    // The shared data is copied too, so naming one item never renames the template or
                    // the other items built from it.
                    drop.m_itemData.m_shared = (ItemDrop.ItemData.SharedData)MemberClone.Invoke(drop.m_itemData.m_shared, null);
                    ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                    if (!string.IsNullOrEmpty(definition.NameToken)) shared.m_name = definition.NameToken;
                    if (!string.IsNullOrEmpty(definition.DescriptionToken)) shared.m_description = definition.DescriptionToken;
                    Sprite baked = AssetRegistry.GetIcon(definition.PrefabId);
                    if (baked != null) shared.m_icons = new[] { baked };
                    if (!ReapplyGeneratedVisualState(item, definition.PrefabId))
                        AlchemyGeneratedAssetState.RecordVisualShaderFallback(definition.PrefabId, "visual state could not be applied");
                    Items.Add(definition.PrefabId, item);
                    AssetRegistry.Items.Add(item);
                    built.Add(item);
                }
                catch (Exception e)
                {
                    if (item != null) UnityEngine.Object.Destroy(item);
                    AlchemyGeneratedAssetState.RecordGenerationFailure(definition.PrefabId, e.Message);
                }
            }
            Launch.databaseAddMethods.AddItems(db, built);
            IsBuilt = true;
            ModLog.DiagnosticInfo("Alchemy", "Generated items=" + Items.Count + "/" + definitions.Length + ".");
        }

        private static AlchemyVisualEffect Effect(EssenceType essence)
        {
            switch (essence)
            {
                case EssenceType.Vitality: return AlchemyVisualEffect.Health;
                case EssenceType.Endurance: return AlchemyVisualEffect.Stamina;
                case EssenceType.Arcane: return AlchemyVisualEffect.Eitr;
                default: return AlchemyVisualEffect.None;
            }
        }

        private static AlchemyVisualEffect Effect(AffinityType affinity)
        {
            switch (affinity)
            {
                case AffinityType.Fire: return AlchemyVisualEffect.Fire;
                case AffinityType.Frost: return AlchemyVisualEffect.Frost;
                case AffinityType.Lightning: return AlchemyVisualEffect.Lightning;
                case AffinityType.Poison: return AlchemyVisualEffect.Poison;
                case AffinityType.Spirit: return AlchemyVisualEffect.Spirit;
                default: return AlchemyVisualEffect.None;
            }
        }
    }
}
