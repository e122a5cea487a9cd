/*
 * Adds creature trophies from TrophyList.Names to the vanilla piece_turret prefab's
 * m_configTargets list, then copies that merged list onto Early Ballista prefabs and instances.
 * Everything goes through reflection because the target entry type is only known at runtime.
 * EnsureScene must run first for the current ZNetScene: it forces a full merge and arms Ensure,
 * which per-turret callers use to pull the latest list. TryPrepareVanilla keeps a snapshot of the
 * base list, item count and prefab count so that repeat calls skip the merge, and each merge bumps
 * a revision counter that CopyTargets checks per destination turret to avoid copying again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Fletcher
{
    /// <summary>
    /// Synchronizes NORLAZO trophy targets with the runtime instances of vanilla piece_turret and
    /// piece_early_ballista_bal. The vanilla turret list is extended with NORLAZO trophies and then
    /// copied onto the exact Early Ballista prefab and its instances.
    /// </summary>
    internal static class FletcherTurretTargetService
    {
        /// <summary>
        /// Exact prefab names; ExactPrefabName also accepts each of them with Unity's "(Clone)"
        /// suffix for instances.
        /// </summary>
        private const string VanillaId = "piece_turret";
        private const string EarlyId = "piece_early_ballista_bal";
        private const string TrophyPrefix = "Trophy";
        private const string BalSuffix = "_bal";
        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Read from the Turret type once; if it or the entry fields below are missing,
        /// TryPrepareVanilla logs one warning and changes nothing.
        /// </summary>
        private static readonly FieldInfo ConfigField = typeof(Turret).GetField("m_configTargets", MemberFlags);
        /// <summary>
        /// Object.MemberwiseClone gives a shallow copy of an entry whose concrete type is known
        /// only at runtime.
        /// </summary>
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", MemberFlags);
        /// <summary>
        /// Weak keys let destroyed turrets drop out of the table; a new table is created on a scene
        /// change or Reset, so every turret gets a fresh copy afterwards.
        /// </summary>
        private static ConditionalWeakTable<Turret, AppliedState> _applied =
            new ConditionalWeakTable<Turret, AppliedState>();
        /// <summary>
        /// The entry type is the single generic argument of the field's type, e.g. X for
        /// List&lt;X&gt;; a non-generic field type leaves it null and disables the service.
        /// </summary>
        private static readonly Type ConfigEntryType =
            ConfigField != null && ConfigField.FieldType.IsGenericType
                ? ConfigField.FieldType.GetGenericArguments()[0]
                : null;
        private static readonly FieldInfo ConfigItemField =
            ConfigEntryType != null ? ConfigEntryType.GetField("m_item", MemberFlags) : null;
        private static readonly FieldInfo ConfigTargetsField =
            ConfigEntryType != null ? ConfigEntryType.GetField("m_targets", MemberFlags) : null;

        /// <summary>
        /// Set only by EnsureScene; Ensure does nothing until it has run for the same scene
        /// instance.
        /// </summary>
        private static ZNetScene _lateScene;
        private static bool _lateReady;
        private static ZNetScene _scene;
        private static ObjectDB _db;
        private static Turret _vanilla;
        /// <summary>
        /// Snapshot of the last merge input; the -1 counts can never equal a real count, so the
        /// first call after a reset always merges.
        /// </summary>
        private static IList _lastBaseList;
        private static int _lastBaseCount = -1;
        private static int _lastItemsCount = -1;
        private static int _lastSceneCount = -1;
        /// <summary>
        /// Goes up once per completed merge; CopyTargets compares it with each destination's
        /// AppliedState.Revision.
        /// </summary>
        private static int _revision;
        private static int _lastAdded;
        private static int _lastUnresolved;

        /// <summary>
        /// Runs the forced merge for a newly loaded scene, then pushes the result onto the Early
        /// Ballista prefab so that later instances start from the merged list.
        /// </summary>
        internal static void EnsureScene(ZNetScene scene)
        {
            // An item database with no items would resolve every trophy as missing, so the call
            // waits until the items are loaded.
            if (scene == null || scene.m_prefabs == null || ObjectDB.instance == null ||
                ObjectDB.instance.m_items == null || ObjectDB.instance.m_items.Count == 0)
                return;

            _lateScene = scene;
            _lateReady = true;
            if (!TryPrepareVanilla(scene, true)) return;

            GameObject early = FindPrefab(scene, EarlyId);
            if (early != null) CopyToEarly(early.GetComponent<Turret>());
        }

        /// <summary>
        /// Per-instance entry point: it only acts on the two turret prefab names and only after
        /// EnsureScene has armed the service for the current scene.
        /// </summary>
        internal static void Ensure(Turret turret)
        {
            if (turret == null || !IsRelevant(turret.gameObject.name)) return;

            ZNetScene scene = ZNetScene.instance;
            if (!_lateReady || !ReferenceEquals(scene, _lateScene) || scene == null) return;
            // Not forced, so the merge is skipped when the snapshot still matches and the call
            // only copies.
            if (!TryPrepareVanilla(scene, false)) return;

            // Early Ballista instances get the merged list; other piece_turret instances get it
            // too, except the vanilla prefab itself, which is the source.
            if (IsEarly(turret.gameObject.name)) CopyToEarly(turret);
            else if (!ReferenceEquals(turret, _vanilla)) CopyTargets(_vanilla, turret);
        }

        /// <summary>
        /// Returns true when the vanilla prefab holds a usable merged list; force skips the
        /// snapshot check and always rebuilds the list.
        /// </summary>
        private static bool TryPrepareVanilla(ZNetScene scene, bool force)
        {
            if (ConfigField == null || ConfigItemField == null || ConfigTargetsField == null || CloneMethod == null)
            {
                ModLog.WarningOnce("fletcher-target-api",
                    "[Fletcher] Turret trophy Config Targets API differs from expected m_configTargets/m_item/m_targets; no lists modified.");
                return false;
            }

            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_items == null || db.m_items.Count == 0) return false;
            // A different scene instance clears every cached reference and the applied table,
            // because prefabs and lists from the old scene no longer apply.
            if (!ReferenceEquals(scene, _scene))
            {
                _scene = scene;
                _db = null;
                _vanilla = null;
                _lastBaseList = null;
                _lastBaseCount = -1;
                _lastItemsCount = -1;
                _lastSceneCount = -1;
                _applied = new ConditionalWeakTable<Turret, AppliedState>();
            }

            GameObject vanillaPrefab = FindPrefab(scene, VanillaId);
            Turret vanilla = vanillaPrefab != null ? vanillaPrefab.GetComponent<Turret>() : null;
            // If the prefab's Turret changed, the base-list snapshot belongs to the old object and
            // must not satisfy the fast path.
            if (!ReferenceEquals(_vanilla, vanilla))
            {
                _vanilla = vanilla;
                _lastBaseList = null;
                _lastBaseCount = -1;
            }
            if (_vanilla == null) return false;

            IList baseList = GetTargets(_vanilla);
            // An empty base list is refused so that an empty list is never copied onto the Early
            // Ballista.
            if (baseList == null || baseList.Count == 0)
            {
                ModLog.WarningOnce("fletcher-target-base-empty",
                    "[Fletcher] Vanilla piece_turret has no usable Config Targets; refusing to overwrite NORLAZO Early Ballista list.");
                return false;
            }

            int sceneCount = scene.m_prefabs != null ? scene.m_prefabs.Count : 0;
            // Fast path: same item database, same installed list object and equal counts, e.g. 40
            // targets, 900 items and 2000 prefabs both times, means nothing new can be merged.
            if (!force && ReferenceEquals(_db, db) && ReferenceEquals(_lastBaseList, baseList) &&
                _lastBaseCount == baseList.Count && _lastItemsCount == db.m_items.Count &&
                _lastSceneCount == sceneCount)
                return true;

            // Built as a new list of the base list's runtime type; the prefab keeps its current
            // list until SetValue, so a failed merge leaves it unchanged.
            IList merged = NewList(ConfigField.FieldType, baseList);
            if (merged == null)
            {
                ModLog.WarningOnce("fletcher-target-list-api",
                    "[Fletcher] Unsupported Turret Config Targets list type; no lists modified.");
                return false;
            }
            foreach (object entry in baseList) merged.Add(entry);

            // Maps each trophy id to its first entry index; later duplicates are ignored, so only
            // the first entry for an id is ever refreshed.
            Dictionary<string, int> existing = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < merged.Count; i++)
            {
                string id = EntryTrophyId(merged[i]);
                if (!string.IsNullOrEmpty(id) && !existing.ContainsKey(id)) existing.Add(id, i);
            }

            int added = 0, replaced = 0, unresolved = 0;
            List<string> unresolvedIds = new List<string>();
            // Each name either refreshes an existing entry, adds a new one, or is counted as
            // unresolved with a reason suffix for the diagnostic log.
            foreach (string trophyId in TrophyList.Names)
            {
                GameObject itemPrefab = db.GetItemPrefab(trophyId);
                ItemDrop item = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
                // The prefab must carry an ItemDrop whose shared data marks it as a Trophy; any
                // other item is rejected.
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null ||
                    item.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy)
                {
                    unresolved++;
                    unresolvedIds.Add(trophyId + " (ItemDrop)");
                    continue;
                }

                GameObject creature = ResolveCreature(scene, trophyId);
                if (creature == null)
                {
                    unresolved++;
                    unresolvedIds.Add(trophyId + " (BMM Character not registered in ZNetScene)");
                    continue;
                }

                int entryIndex;
                object newEntry;
                // An entry already on the list is refreshed in place only when its item or
                // creature target differs, so an unchanged entry is not counted as replaced.
                if (existing.TryGetValue(trophyId, out entryIndex))
                {
                    object refreshed;
                    bool changed;
                    if (!TryRefreshTarget(merged[entryIndex], item, creature, out refreshed, out changed))
                    {
                        unresolved++;
                        unresolvedIds.Add(trophyId + " (mapping schema)");
                        continue;
                    }
                    if (changed)
                    {
                        merged[entryIndex] = refreshed;
                        replaced++;
                    }
                    continue;
                }

                if (!TryCreateTarget(item, creature, out newEntry))
                {
                    unresolved++;
                    unresolvedIds.Add(trophyId + " (mapping schema)");
                    continue;
                }

                merged.Add(newEntry);
                existing.Add(trophyId, merged.Count - 1);
                added++;
            }

            // Writes only when something was added or replaced; otherwise the existing list stays
            // installed.
            if (added > 0 || replaced > 0) ConfigField.SetValue(_vanilla, merged);
            _db = db;
            // Read back after the write, so the snapshot holds the list now installed and the next
            // unforced call finds it unchanged.
            _lastBaseList = GetTargets(_vanilla);
            _lastBaseCount = _lastBaseList.Count;
            _lastItemsCount = db.m_items.Count;
            _lastSceneCount = sceneCount;
            _lastAdded = added;
            _lastUnresolved = unresolved;
            _revision++;
            ModLog.DiagnosticInfo("Fletcher",
                "Turret Config Targets (late scene sync): vanilla+existing=" + baseList.Count +
                ", newNORLAZO=" + added + ", refreshedNORLAZO=" + replaced +
                ", unresolvedNORLAZO=" + unresolved + ", sourceTotal=" + _lastBaseCount + ".");
            if (unresolved > 0)
                ModLog.DiagnosticInfo("Fletcher",
                    "Unresolved optional NORLAZO trophy targets: " + string.Join(", ", unresolvedIds.ToArray()));
            return true;
        }

        private static IList GetTargets(Turret turret)
        {
            return turret != null && ConfigField != null ? ConfigField.GetValue(turret) as IList : null;
        }

        /// <summary>
        /// The trophy id is the GameObject name of the entry's ItemDrop, matching the names looked
        /// up in ObjectDB.
        /// </summary>
        private static string EntryTrophyId(object entry)
        {
            if (entry == null || ConfigItemField == null) return null;
            ItemDrop item = ConfigItemField.GetValue(entry) as ItemDrop;
            return item != null ? item.gameObject.name : null;
        }

        /// <summary>
        /// Builds the target value the nested list's element type needs: the creature's name for
        /// string, the GameObject itself, or a component of that type, which can be null.
        /// </summary>
        private static object ResolveTarget(GameObject creature)
        {
            if (creature == null || ConfigTargetsField == null || !ConfigTargetsField.FieldType.IsGenericType)
                return null;
            Type elementType = ConfigTargetsField.FieldType.GetGenericArguments()[0];
            if (elementType == typeof(string)) return creature.name;
            if (elementType.IsAssignableFrom(typeof(GameObject))) return creature;
            if (typeof(Component).IsAssignableFrom(elementType)) return creature.GetComponent(elementType);
            return null;
        }

        /// <summary>
        /// Matches by GameObject name, not by reference, so a string target and a component target
        /// for the same creature both count as a match.
        /// </summary>
        private static bool SameTarget(object entry, GameObject creature)
        {
            if (entry == null || creature == null) return false;
            string text = entry as string;
            if (text != null) return string.Equals(text, creature.name, StringComparison.Ordinal);
            GameObject go = entry as GameObject;
            if (go != null) return string.Equals(go.name, creature.name, StringComparison.Ordinal);
            Component component = entry as Component;
            return component != null && component.gameObject != null &&
                   string.Equals(component.gameObject.name, creature.name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Rebuilds the nested target list with only the first matching target swapped for the
        /// fresh value, then clones the entry; changed stays false when neither the list nor the
        /// item differs.
        /// </summary>
        private static bool TryRefreshTarget(object original, ItemDrop item, GameObject creature,
            out object updated, out bool changed)
        {
            updated = original;
            changed = false;
            if (original == null || item == null || creature == null) return false;
            object fresh = ResolveTarget(creature);
            if (fresh == null) return false;

            IList oldTargets = ConfigTargetsField.GetValue(original) as IList;
            IList newTargets = NewList(ConfigTargetsField.FieldType, oldTargets);
            if (newTargets == null) return false;
            // A missing nested list counts as a change, since it will be created holding only the
            // fresh target.
            bool nestedChanged = oldTargets == null;
            bool replacement = false;
            if (oldTargets != null)
            {
                for (int i = 0; i < oldTargets.Count; i++)
                {
                    object entry = oldTargets[i];
                    if (SameTarget(entry, creature))
                    {
                        // Only the first match can be replaced; later matches, and a first match
                        // that already equals the fresh value, are kept as they are, and
                        // replacement still blocks the append below.
                        if (!replacement && !object.Equals(entry, fresh))
                        {
                            newTargets.Add(fresh);
                            nestedChanged = true;
                        }
                        else
                        {
                            newTargets.Add(entry);
                        }
                        replacement = true;
                    }
                    else
                    {
                        newTargets.Add(entry);
                    }
                }
            }
            if (!replacement)
            {
                newTargets.Add(fresh);
                nestedChanged = true;
            }
            // Nothing differs, so the call succeeds without cloning and merged keeps the original
            // entry.
            if (!nestedChanged && ReferenceEquals(ConfigItemField.GetValue(original), item)) return true;

            try
            {
                // The clone is edited instead of the original, which is still referenced from the
                // vanilla base list.
                updated = CloneMethod.Invoke(original, null);
                ConfigItemField.SetValue(updated, item);
                ConfigTargetsField.SetValue(updated, newTargets);
                changed = true;
                return true;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("fletcher-target-rebind",
                    "[Fletcher] Could not refresh a NORLAZO trophy target: " + ex.Message);
                updated = original;
                return false;
            }
        }

        /// <summary>
        /// Creates a new entry holding the item and a one-element target list; the true argument
        /// lets Activator use a non-public parameterless constructor.
        /// </summary>
        private static bool TryCreateTarget(ItemDrop item, GameObject creature, out object entry)
        {
            entry = null;
            if (item == null || creature == null || ConfigTargetsField == null) return false;
            IList targets = NewList(ConfigTargetsField.FieldType, null);
            object target = ResolveTarget(creature);
            if (targets == null || target == null) return false;
            targets.Add(target);

            try
            {
                object created = Activator.CreateInstance(ConfigEntryType, true);
                ConfigItemField.SetValue(created, item);
                ConfigTargetsField.SetValue(created, targets);
                entry = created;
                return true;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("fletcher-target-constructor",
                    "[Fletcher] Cannot construct Turret Config Target: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Strips the prefix and looks for a Character prefab; e.g. "TrophyFoo_bal" tries "Foo_bal"
        /// and then "Foo".
        /// </summary>
        private static GameObject ResolveCreature(ZNetScene scene, string trophyId)
        {
            if (scene == null || string.IsNullOrEmpty(trophyId) ||
                !trophyId.StartsWith(TrophyPrefix, StringComparison.Ordinal))
                return null;

            string creatureName = trophyId.Substring(TrophyPrefix.Length);
            GameObject exact = FindRegisteredCharacter(scene, creatureName);
            if (IsCreature(exact)) return exact;
            if (creatureName.EndsWith(BalSuffix, StringComparison.Ordinal))
            {
                string vanillaName = creatureName.Substring(0, creatureName.Length - BalSuffix.Length);
                GameObject fallback = FindRegisteredCharacter(scene, vanillaName);
                if (IsCreature(fallback)) return fallback;
            }
            return null;
        }

        private static GameObject FindRegisteredCharacter(ZNetScene scene, string id)
        {
            if (scene == null || scene.m_namedPrefabs == null || string.IsNullOrEmpty(id)) return null;
            GameObject prefab = scene.GetPrefab(id);
            return IsCreature(prefab) ? prefab : null;
        }

        private static bool IsCreature(GameObject prefab)
        {
            return prefab != null && prefab.GetComponent<Character>() != null;
        }

        /// <summary>
        /// Tries the named-prefab lookup first, then scans m_prefabs by exact name.
        /// </summary>
        private static GameObject FindPrefab(ZNetScene scene, string id)
        {
            if (scene == null || string.IsNullOrEmpty(id)) return null;
            if (scene.m_namedPrefabs != null)
            {
                GameObject named = scene.GetPrefab(id);
                if (named != null) return named;
            }
            if (scene.m_prefabs != null)
            {
                foreach (GameObject prefab in scene.m_prefabs)
                    if (prefab != null && string.Equals(prefab.name, id, StringComparison.Ordinal))
                        return prefab;
            }
            return null;
        }

        /// <summary>
        /// Creates an empty list with the model's runtime type when a model is given; a generic
        /// interface such as IList&lt;T&gt; becomes List&lt;T&gt;. Any failure returns null.
        /// </summary>
        private static IList NewList(Type declaredType, IList model)
        {
            if (declaredType == null) return null;
            try
            {
                Type concrete = model != null ? model.GetType() : declaredType;
                if (concrete.IsInterface && concrete.IsGenericType)
                    concrete = typeof(List<>).MakeGenericType(concrete.GetGenericArguments()[0]);
                return Activator.CreateInstance(concrete) as IList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void CopyToEarly(Turret early)
        {
            if (early != null && IsEarly(early.gameObject.name)) CopyTargets(_vanilla, early);
        }

        /// <summary>
        /// Gives the destination its own copy of the entries and their nested lists, so later edits
        /// to one turret's list do not change another's list.
        /// </summary>
        private static void CopyTargets(Turret source, Turret destination)
        {
            if (source == null || destination == null || ReferenceEquals(source, destination)) return;
            IList revised = GetTargets(source);
            if (revised == null || revised.Count == 0) return;
            AppliedState state = _applied.GetOrCreateValue(destination);
            IList current = GetTargets(destination);
            // Skips the copy when this destination already got the current revision and still
            // holds the exact list it was given.
            if (state.Revision == _revision && ReferenceEquals(state.LastList, current)) return;

            IList copied = NewList(ConfigField.FieldType, revised);
            if (copied == null) return;
            try
            {
                foreach (object entry in revised)
                {
                    if (entry == null) { copied.Add(null); continue; }
                    // A shallow clone would share the nested list, so the clone gets a fresh
                    // nested list filled with the same elements.
                    object targetCopy = CloneMethod.Invoke(entry, null);
                    IList nested = ConfigTargetsField.GetValue(entry) as IList;
                    if (nested != null)
                    {
                        IList nestedCopy = NewList(ConfigTargetsField.FieldType, nested);
                        if (nestedCopy == null) throw new InvalidOperationException("Cannot clone nested target list.");
                        foreach (object nestedEntry in nested) nestedCopy.Add(nestedEntry);
                        ConfigTargetsField.SetValue(targetCopy, nestedCopy);
                    }
                    copied.Add(targetCopy);
                }
                // The destination and its state change only after every entry has been copied; an
                // exception leaves both unchanged.
                ConfigField.SetValue(destination, copied);
                state.LastList = copied;
                state.Revision = _revision;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("fletcher-target-copy",
                    "[Fletcher] Config Targets copy aborted; target list unchanged: " + ex.Message);
            }
        }

        private static bool IsRelevant(string name) { return IsEarly(name) || IsVanilla(name); }
        private static bool IsEarly(string name) { return ExactPrefabName(name, EarlyId); }
        private static bool IsVanilla(string name) { return ExactPrefabName(name, VanillaId); }
        private static bool ExactPrefabName(string name, string id)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return string.Equals(name, id, StringComparison.Ordinal) ||
                   string.Equals(name, id + "(Clone)", StringComparison.Ordinal);
        }

        /// <summary>
        /// Restores the state before any scene sync, so Ensure is inert until EnsureScene runs
        /// again.
        /// </summary>
        internal static void Reset()
        {
            _lateScene = null;
            _lateReady = false;
            _scene = null;
            _db = null;
            _vanilla = null;
            _lastBaseList = null;
            _lastBaseCount = -1;
            _lastItemsCount = -1;
            _lastSceneCount = -1;
            _revision = 0;
            _lastAdded = 0;
            _lastUnresolved = 0;
            _applied = new ConditionalWeakTable<Turret, AppliedState>();
        }

        /// <summary>
        /// Records what CopyTargets last gave one turret; the initial -1 revision never equals the
        /// counter, which starts at 0 and only goes up.
        /// </summary>
        private sealed class AppliedState
        {
            internal IList LastList;
            internal int Revision = -1;
        }
    }
}
