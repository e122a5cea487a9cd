/*
 * Stages a hidden copy of the bee effect found under the cabbage sapling prefab, then attaches
 * inactive clones of it to live networked plants when asked. PrepareScenePrefabs must run first,
 * since GetOrCreateRuntimeEffect only clones from the staged template. SetVisible toggles a clone,
 * and Reset destroys the template so a later PrepareScenePrefabs call can stage it again. In batch
 * mode, staging and attaching do nothing and the feature reports itself as disabled.
 */
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Features.Farming
{
    internal static class BeePollinationVisualService
    {
        private const string SourcePrefab = "sapling_Cabbage_bal";
        private const string EffectChild = "BeeEffect";
        /// <summary>
        /// Stays null until staging succeeds. Once it is set, PrepareScenePrefabs returns at once,
        /// so the scan runs only until a template exists.
        /// </summary>
        private static GameObject _stagedTemplate;
        /// <summary>
        /// Limits the missing-template message to one per Reset cycle.
        /// </summary>
        private static bool _missingTemplateReported;

        internal static void PrepareScenePrefabs(IList<GameObject> prefabs)
        {
            if (prefabs == null || Application.isBatchMode || _stagedTemplate != null) return;
            Transform source = null;
            for (int i = 0; i < prefabs.Count; i++)
            {
                var prefab = prefabs[i];
                // A prefab with the right name but no effect child does not stop the scan. A later
                // prefab with the same name may still supply the child.
                if (prefab == null || !string.Equals(prefab.name, SourcePrefab, StringComparison.Ordinal)) continue;
                source = prefab.transform.Find(EffectChild);
                if (source != null) break;
            }
            if (source == null)
            {
                if (!_missingTemplateReported)
                {
                    _missingTemplateReported = true;
                    ModLog.DiagnosticInfo("Farming", "BeeEffect template not found on " + SourcePrefab + "; pollination gameplay is unchanged.");
                }
                return;
            }
            // This deactivates the child on the source prefab itself, not on a copy, so the source
            // stays hidden as well.
            if (source.gameObject.activeSelf) source.gameObject.SetActive(false);
            // The search includes inactive descendants, so a hidden network view is also rejected.
            if (source.GetComponentInChildren<ZNetView>(true) != null)
            {
                ModLog.WarningOnce("Farming.BeeEffect.NetworkedTemplate", "BeeEffect must not contain ZNetView; pollination visuals were skipped.");
                return;
            }
            if (Brivovel.Core.Launch.PrefabContainer == null)
            {
                ModLog.WarningOnce("Farming.BeeEffect.NoPrefabContainer", "BeeEffect could not be staged because NORLAZO PrefabContainer is not ready.");
                return;
            }
            // If the clone fails, _stagedTemplate stays null and the guard above lets the next
            // call try again.
            _stagedTemplate = PrefabCloneService.Clone(source.gameObject, EffectChild, false, false);
            if (_stagedTemplate == null) ModLog.WarningOnce("Farming.BeeEffect.StageFailed", "BeeEffect template could not be staged in NORLAZO PrefabContainer.");
            else _stagedTemplate.SetActive(false);
        }

        internal static GameObject FindEffect(Plant plant)
        {
            if (plant == null || Application.isBatchMode) return null;
            // Transform.Find searches direct children only, so an effect nested deeper under the
            // plant is not found.
            var child = plant.transform.Find(EffectChild);
            return child != null ? child.gameObject : null;
        }

        internal static GameObject GetOrCreateRuntimeEffect(Plant plant)
        {
            if (plant == null || Application.isBatchMode) return null;
            var existing = FindEffect(plant);
            if (existing != null) return existing;
            // Only plants with a valid network view and ZDO get a new effect. An existing child is
            // still returned for other plants.
            if (_stagedTemplate == null || plant.m_nview == null || !plant.m_nview.IsValid() || plant.m_nview.GetZDO() == null) return null;
            GameObject clone = null;
            try
            {
                clone = UnityEngine.Object.Instantiate(_stagedTemplate);
                if (clone == null) return null;
                clone.name = EffectChild;
                // The clone stays hidden until SetVisible turns it on.
                clone.SetActive(false);
                clone.transform.SetParent(plant.transform, false);
                // Turns a rejected parent into the catch path, so the unparented clone is
                // destroyed instead of left in the scene.
                if (clone.transform.parent != plant.transform) throw new InvalidOperationException("BeeEffect parent was rejected by Unity");
                return clone;
            }
            catch (Exception ex)
            {
                if (clone != null) UnityEngine.Object.Destroy(clone);
                ModLog.WarningOnce("Farming.BeeEffect.RuntimeAttachFailed", "BeeEffect could not attach to a live Plant: " + ex.Message);
                return null;
            }
        }

        internal static void SetVisible(GameObject effect, bool active)
        {
            // Skips SetActive when the state already matches.
            if (effect == null || effect.activeSelf == active) return;
            effect.SetActive(active);
        }

        /// <summary>
        /// A missing config entry counts as disabled.
        /// </summary>
        internal static bool IsEnabledLocally() { return !Application.isBatchMode && FarmingUtilityConfig.ShowPlantBeeEffect != null && FarmingUtilityConfig.ShowPlantBeeEffect.Value; }

        internal static void Reset()
        {
            if (_stagedTemplate != null)
            {
                _stagedTemplate.SetActive(false);
                UnityEngine.Object.Destroy(_stagedTemplate);
                _stagedTemplate = null;
            }
            _missingTemplateReported = false;
        }
    }
}
