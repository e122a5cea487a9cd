/*
 * Walks the effect lists found on a game object's components and re-points each referenced effect
 * prefab to the GameObject that the ZNetScene registers under the same name. Every public Replace
 * method first calls EnsurePrefabLookup, which builds a name-to-prefab dictionary from the scene
 * and rebuilds it only when the scene instance or its combined prefab count changes. Names ending
 * in "_bal" are counted and left alone. Names with no match keep their reference and go into a set
 * that FlushMissingEffectSummary reports. The counters add up across every call until
 * InvalidateCache resets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Assets
{
    public class FxReplacment
    {
        /// <summary>
        /// Uses ordinal comparison, so a prefab name must match exactly, including case, to be
        /// swapped.
        /// </summary>
        private readonly Dictionary<string, GameObject> _prefabLookup = new Dictionary<string, GameObject>(StringComparer.Ordinal);
        /// <summary>
        /// Holds distinct unresolved names, gathered between lookup rebuilds.
        /// </summary>
        private readonly HashSet<string> _missingEffectWarnings = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The value -1 can never equal a real count, which is zero or more, so the first
        /// EnsurePrefabLookup call always builds the dictionary.
        /// </summary>
        private int _cachedPrefabCount = -1;
        /// <summary>
        /// Stores how many unresolved names the last logged summary covered, so a later flush logs
        /// again only when the set has grown.
        /// </summary>
        private int _reportedMissingEffectCount;
        /// <summary>
        /// These three counters only feed the diagnostic report. A lookup rebuild leaves them
        /// untouched, and only InvalidateCache zeroes them.
        /// </summary>
        private int _effectReferencesInspected;
        private int _effectReferencesResolved;
        private int _authoredBalReferencesSkipped;
        /// <summary>
        /// This scene and _cachedPrefabCount together decide whether the lookup must be rebuilt.
        /// </summary>
        private ZNetScene _cachedScene;

        /// <summary>
        /// Builds the lookup ahead of time, so the first Replace call does not pay for it. A null
        /// scene is ignored here, unlike inside EnsurePrefabLookup, where it clears the cache.
        /// </summary>
        public void Prepare(ZNetScene zNetScene)
        {
            if (zNetScene == null)
                return;

            EnsurePrefabLookup(zNetScene);
        }

        /// <summary>
        /// Each component type is checked on its own, so an object that has several of them gets
        /// all of their lists processed.
        /// </summary>
        public void ReplaceOnObject(GameObject gameObject, ZNetScene zNetScene)
        {
            if (gameObject == null || zNetScene == null)
                return;

            EnsurePrefabLookup(zNetScene);

            var spawnArea = gameObject.GetComponent<SpawnArea>();
            if (spawnArea != null)
                ReplaceEffectList(spawnArea.m_spawnEffects, zNetScene);

            var destructible = gameObject.GetComponent<Destructible>();
            if (destructible != null)
            {
                ReplaceEffectList(destructible.m_hitEffect, zNetScene);
                ReplaceEffectList(destructible.m_destroyedEffect, zNetScene);
            }

            var projectile = gameObject.GetComponent<Projectile>();
            if (projectile != null)
            {
                ReplaceEffectList(projectile.m_hitEffects, zNetScene);
                ReplaceEffectList(projectile.m_hitWaterEffects, zNetScene);
                ReplaceEffectList(projectile.m_spawnOnHitEffects, zNetScene);
            }
        }

        /// <summary>
        /// Handles harvestable and mineable objects; for a Destructible component it changes the
        /// same two lists that ReplaceOnObject does.
        /// </summary>
        public void ReplaceOnVegetation(GameObject gameObject, ZNetScene zNetScene)
        {
            if (gameObject == null || zNetScene == null)
                return;

            EnsurePrefabLookup(zNetScene);

            var pickable = gameObject.GetComponent<Pickable>();
            if (pickable != null)
                ReplaceEffectList(pickable.m_pickEffector, zNetScene);

            var destructible = gameObject.GetComponent<Destructible>();
            if (destructible != null)
            {
                ReplaceEffectList(destructible.m_hitEffect, zNetScene);
                ReplaceEffectList(destructible.m_destroyedEffect, zNetScene);
            }

            var mineRock5 = gameObject.GetComponent<MineRock5>();
            if (mineRock5 != null)
            {
                ReplaceEffectList(mineRock5.m_hitEffect, zNetScene);
                ReplaceEffectList(mineRock5.m_destroyedEffect, zNetScene);
            }

            var mineRock = gameObject.GetComponent<MineRock>();
            if (mineRock != null)
            {
                ReplaceEffectList(mineRock.m_hitEffect, zNetScene);
                ReplaceEffectList(mineRock.m_destroyedEffect, zNetScene);
            }
        }

        /// <summary>
        /// Handles humanoids' effect lists plus footsteps.
        /// </summary>
        public void ReplaceOnMonster(GameObject gameObject, ZNetScene zNetScene)
        {
            if (gameObject == null || zNetScene == null)
                return;

            EnsurePrefabLookup(zNetScene);

            var humanoid = gameObject.GetComponent<Humanoid>();
            if (humanoid != null)
            {
                ReplaceEffectList(humanoid.m_dropEffects, zNetScene);
                ReplaceEffectList(humanoid.m_backstabHitEffects, zNetScene);
                ReplaceEffectList(humanoid.m_consumeItemEffects, zNetScene);
                ReplaceEffectList(humanoid.m_critHitEffects, zNetScene);
                ReplaceEffectList(humanoid.m_deathEffects, zNetScene);
                ReplaceEffectList(humanoid.m_hitEffects, zNetScene);
                ReplaceEffectList(humanoid.m_jumpEffects, zNetScene);
                ReplaceEffectList(humanoid.m_perfectBlockEffect, zNetScene);
                ReplaceEffectList(humanoid.m_pickupEffects, zNetScene);
                ReplaceEffectList(humanoid.m_slideEffects, zNetScene);
                ReplaceEffectList(humanoid.m_tarEffects, zNetScene);
                ReplaceEffectList(humanoid.m_waterEffects, zNetScene);
            }

            // FootStep effects keep plain GameObject arrays rather than EffectList objects, so
            // they go through a separate loop.
            var footStep = gameObject.GetComponent<FootStep>();
            if (footStep != null)
                ReplaceFootStepEffects(footStep, zNetScene);
        }

        /// <summary>
        /// Returns early when the ItemDrop, its item data or its shared data is null. Otherwise all
        /// five effect lists are read from the shared data.
        /// </summary>
        public void ReplaceOnItem(GameObject gameObject, ZNetScene zNetScene)
        {
            if (gameObject == null || zNetScene == null)
                return;

            EnsurePrefabLookup(zNetScene);

            var itemDrop = gameObject.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                return;

            ReplaceEffectList(itemDrop.m_itemData.m_shared.m_hitEffect, zNetScene);
            ReplaceEffectList(itemDrop.m_itemData.m_shared.m_hitTerrainEffect, zNetScene);
            ReplaceEffectList(itemDrop.m_itemData.m_shared.m_holdStartEffect, zNetScene);
            ReplaceEffectList(itemDrop.m_itemData.m_shared.m_trailStartEffect, zNetScene);
            ReplaceEffectList(itemDrop.m_itemData.m_shared.m_blockEffect, zNetScene);
        }

        /// <summary>
        /// Handles building pieces.
        /// </summary>
        public void ReplaceFxOnPiece(GameObject gameObject, ZNetScene zNetScene)
        {
            if (gameObject == null || zNetScene == null)
                return;

            EnsurePrefabLookup(zNetScene);

            var piece = gameObject.GetComponent<Piece>();
            if (piece != null)
                ReplaceEffectList(piece.m_placeEffect, zNetScene);

            var wearNTear = gameObject.GetComponent<WearNTear>();
            if (wearNTear != null)
                ReplaceEffectList(wearNTear.m_hitEffect, zNetScene);
        }

        /// <summary>
        /// Forces a full rebuild on the next lookup and zeroes every counter and the unresolved
        /// set. Call it when the scene's prefabs may have changed without the combined count
        /// changing.
        /// </summary>
        public void InvalidateCache()
        {
            _cachedScene = null;
            _cachedPrefabCount = -1;
            _prefabLookup.Clear();
            _missingEffectWarnings.Clear();
            _reportedMissingEffectCount = 0;
            _effectReferencesInspected = 0;
            _effectReferencesResolved = 0;
            _authoredBalReferencesSkipped = 0;
        }

        /// <summary>
        /// A null list is skipped without counting anything.
        /// </summary>
        private void ReplaceEffectList(EffectList effectList, ZNetScene zNetScene)
        {
            if (effectList == null)
                return;

            ReplaceEffectData(effectList.m_effectPrefabs, zNetScene);
        }

        /// <summary>
        /// Each EffectData entry is changed in place by setting its m_prefab, so the caller's list
        /// sees the new reference.
        /// </summary>
        private void ReplaceEffectData(EffectList.EffectData[] effects, ZNetScene zNetScene)
        {
            if (effects == null || effects.Length == 0)
                return;

            // Keep the original reference when nothing better exists.
            EnsurePrefabLookup(zNetScene);
            for (var i = 0; i < effects.Length; i++)
            {
                var effectData = effects[i];
                // Null entries and empty prefab slots are not counted as inspected.
                if (effectData == null || effectData.m_prefab == null)
                    continue;

                _effectReferencesInspected++;

                // The "_bal" check runs before the lookup, so such a prefab is never swapped, even
                // when the scene holds a prefab with the same name.
                if (IsAuthoredBalEffect(effectData.m_prefab.name))
                {
                    _authoredBalReferencesSkipped++;
                    continue;
                }

                // The lookup is by the current prefab's own name, so the swap moves the reference
                // to the scene's registered object of that name.
                var replacement = ResolvePrefab(effectData.m_prefab.name);
                if (replacement != null)
                {
                    _effectReferencesResolved++;
                    effectData.m_prefab = replacement;
                    continue;
                }

                // A failed lookup leaves the existing reference as it was and only records the
                // name.
                LogMissingEffectOnce(effectData.m_prefab.name);
            }
        }

        /// <summary>
        /// Applies the same skip, resolve and record rules as ReplaceEffectData, but writes the
        /// result back into the array slot itself.
        /// </summary>
        private void ReplaceFootStepEffects(FootStep footStep, ZNetScene zNetScene)
        {
            if (footStep == null || footStep.m_effects == null)
                return;

            EnsurePrefabLookup(zNetScene);
            for (var i = 0; i < footStep.m_effects.Count; i++)
            {
                var stepEffect = footStep.m_effects[i];
                if (stepEffect == null || stepEffect.m_effectPrefabs == null || stepEffect.m_effectPrefabs.Length == 0)
                    continue;

                for (var j = 0; j < stepEffect.m_effectPrefabs.Length; j++)
                {
                    var effectPrefab = stepEffect.m_effectPrefabs[j];
                    if (effectPrefab == null)
                        continue;

                    _effectReferencesInspected++;

                    if (IsAuthoredBalEffect(effectPrefab.name))
                    {
                        _authoredBalReferencesSkipped++;
                        continue;
                    }

                    var replacement = ResolvePrefab(effectPrefab.name);
                    if (replacement != null)
                    {
                        _effectReferencesResolved++;
                        // The swap is written straight into the array, which replaces the element
                        // that stepEffect holds.
                        stepEffect.m_effectPrefabs[j] = replacement;
                        continue;
                    }

                    LogMissingEffectOnce(effectPrefab.name);
                }
            }
        }

        /// <summary>
        /// Builds or reuses the name-to-prefab dictionary. It returns without work when the same
        /// scene still reports the same combined count.
        /// </summary>
        private void EnsurePrefabLookup(ZNetScene zNetScene)
        {
            // A missing scene or prefab list wipes the cache and all counters, so that no stale
            // prefabs are handed out.
            if (zNetScene == null || zNetScene.m_prefabs == null)
            {
                InvalidateCache();
                return;
            }

            // Sums the list and dictionary sizes to detect change. For example, 1200 prefabs plus
            // 40 named prefabs gives 1240, and the next call rebuilds only if the scene differs or
            // the sum is no longer 1240.
            var prefabCount = zNetScene.m_prefabs.Count +
                              (zNetScene.m_namedPrefabs != null ? zNetScene.m_namedPrefabs.Count : 0);
            if (_cachedScene == zNetScene && _cachedPrefabCount == prefabCount)
                return;

            _cachedScene = zNetScene;
            _cachedPrefabCount = prefabCount;
            _prefabLookup.Clear();
            // Unresolved names depend on the lookup, so the set and the reported count restart
            // with each rebuild.
            _missingEffectWarnings.Clear();
            _reportedMissingEffectCount = 0;

            for (var i = 0; i < zNetScene.m_prefabs.Count; i++)
            {
                var prefab = zNetScene.m_prefabs[i];
                if (prefab == null || string.IsNullOrEmpty(prefab.name))
                    continue;

                // The first object with a given name wins. Because m_prefabs is read first, its
                // entries take precedence over m_namedPrefabs when names clash.
                if (!_prefabLookup.ContainsKey(prefab.name))
                    _prefabLookup.Add(prefab.name, prefab);
            }

            // Named prefabs only fill in names that the list did not already supply.
            if (zNetScene.m_namedPrefabs != null)
            {
                foreach (var prefab in zNetScene.m_namedPrefabs.Values)
                {
                    if (prefab != null &&
                        !string.IsNullOrEmpty(prefab.name) &&
                        !_prefabLookup.ContainsKey(prefab.name))
                    {
                        _prefabLookup.Add(prefab.name, prefab);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an empty name or for a name the dictionary does not hold.
        /// </summary>
        private GameObject ResolvePrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
                return null;

            _prefabLookup.TryGetValue(prefabName, out var prefab);
            return prefab;
        }

        /// <summary>
        /// Can be called repeatedly. It writes the report every time when diagnostics are on, but
        /// logs only when there are new names.
        /// </summary>
        public void FlushMissingEffectSummary()
        {
            var names = new List<string>(_missingEffectWarnings);
            // An ordinal sort gives the same order on every run, which keeps the report and the
            // log line stable.
            names.Sort(StringComparer.Ordinal);

            if (UnboundConfig.FullDiagnosticsEnabled)
                WriteDiagnosticReport(names);

            // For example, if the last log covered 3 names and the set still has 3, nothing is
            // logged; if it has grown to 5, all 5 are logged and 5 is stored.
            if (names.Count <= _reportedMissingEffectCount)
                return;

            _reportedMissingEffectCount = names.Count;
            ModLog.DiagnosticInfo("FX", $"Could not resolve {names.Count} ZNetScene effect reference(s): " + string.Join(", ", names.ToArray()) +
                ". Existing serialized references were retained safely; no guessed replacement was applied.");
        }

        /// <summary>
        /// Writes a header of counts, a blank line, and then either the sorted unresolved names or
        /// "None.".
        /// </summary>
        private void WriteDiagnosticReport(List<string> names)
        {
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                var lines = new List<string>
                {
                    RuntimeBuildIdentity.Describe(),
                    "References inspected: " + _effectReferencesInspected.ToString(),
                    "References resolved: " + _effectReferencesResolved.ToString(),
                    "NORLAZO-authored *_bal references intentionally not swapped: " + _authoredBalReferencesSkipped.ToString(),
                    "Unique unresolved references: " + (names != null ? names.Count : 0).ToString(),
                    string.Empty
                };
                if (names == null || names.Count == 0) lines.Add("None.");
                else lines.AddRange(names);
                // Each write replaces the whole file, so it always shows the latest totals.
                File.WriteAllLines(DiagnosticReportPaths.GetPath("NORLAZO_FxReplacement.txt"), lines.ToArray());
            }
            catch (Exception exception)
            {
                // Any I/O failure is caught and turned into a warning, so the replacement pass
                // carries on.
                ModLog.Warning("[NORLAZO Diagnostics] Failed to write FX replacement report: " + exception.Message);
            }
        }

        /// <summary>
        /// The suffix test ignores case, so both "vfx_hit_BAL" and "vfx_hit_bal" count as "_bal"
        /// effects; a null or empty name never does.
        /// </summary>
        private static bool IsAuthoredBalEffect(string prefabName)
        {
            return !string.IsNullOrEmpty(prefabName) &&
                   prefabName.EndsWith("_bal", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The set drops duplicates, so a name met many times is recorded once.
        /// </summary>
        private void LogMissingEffectOnce(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
                return;

            _missingEffectWarnings.Add(prefabName);
        }
    }
}
