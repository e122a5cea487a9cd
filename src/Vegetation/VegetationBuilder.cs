/*
 * Builds custom zone vegetation and merges it into the game's vegetation list, then copies
 * clear-area settings into the ExpandWorldData assembly through reflection when that assembly is
 * loaded. createVegetationObjects passes each prefab, with the shared registry, to
 * CustomVegetationDefinitions.Register; the registry appends the resulting records to the static
 * ZoneVegetations list. editVege applies vanilla edits, registers further definitions, appends
 * registered records the target list lacks (compared by content key) and finally writes clearArea
 * and clearRadius into ExpandWorldData's Extra dictionary. Reset clears the static list, the
 * registry's keys and the related runtime state, so a later build starts empty.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Vegetation
{
    public class VegetationBuilder
    {
        /// <summary>
        /// Shared by every VegetationBuilder instance and by _registry, which appends to this same
        /// list object. Reset clears it.
        /// </summary>
        public static List<ZoneSystem.ZoneVegetation> ZoneVegetations = new List<ZoneSystem.ZoneVegetation>();
        /// <summary>
        /// Static initializers run in textual order, so ZoneVegetations already exists when the
        /// registry is given it.
        /// </summary>
        private static readonly VegetationRegistry _registry = new VegetationRegistry(ZoneVegetations);

        public void createVegetationObjects(List<UnityEngine.GameObject> vegetationList)
        {
            if (vegetationList == null) return;
            foreach (var prefab in vegetationList)
            {
                CustomVegetationDefinitions.Register(prefab, _registry);
            }
        }

        public void editVege(List<ZoneSystem.ZoneVegetation> vegs)
        {
            if (vegs == null) return;
            // Order matters here. Edits run first, then definitions are registered into
            // ZoneVegetations, then missing ones are copied into vegs, so the final clear-area
            // pass sees the newly added records too.
            VanillaVegetationEdits.Apply(vegs);
            VanillaPrefabVegetationDefinitions.Register(_registry);
            CustomVegetationDefinitions.RegisterFromScene(_registry);
            EnsureCreatedVegetationPresent(vegs);
            ExpandWorldClearAreaCompat.Apply(vegs);
        }

        /// <summary>
        /// Appends each registered record to target unless a record with the same content key is
        /// already there. Keys compare ordinally, so two records that differ in any keyed field
        /// (say m_max 2 versus 3) are both kept.
        /// </summary>
        private static void EnsureCreatedVegetationPresent(List<ZoneSystem.ZoneVegetation> target)
        {
            var existing = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i < target.Count; i++)
            {
                if (target[i] == null) continue;
                // Null entries in target are skipped, not removed.
                existing.Add(VegetationRegistry.BuildVegetationKey(target[i]));
            }

            for (var i = 0; i < ZoneVegetations.Count; i++)
            {
                var veg = ZoneVegetations[i];
                if (veg == null || veg.m_prefab == null) continue;
                // HashSet.Add returns false for a key already seen, which also drops duplicates
                // within ZoneVegetations itself.
                if (!existing.Add(VegetationRegistry.BuildVegetationKey(veg))) continue;
                target.Add(veg);
            }
        }

        public static void Reset()
        {
            ZoneVegetations.Clear();
            _registry.Reset();
            VanillaPrefabVegetationDefinitions.ResetRuntimeState();
            CustomVegetationDefinitions.ResetRuntimeState();
            VegetationClearAreaRegistry.Reset();
        }

        /// <summary>
        /// Returns names from both sources in first-seen order, without empty names or repeats. For
        /// example, [A, B] and [B, C] give [A, B, C].
        /// </summary>
        public static List<string> GetEditedVanillaVegetationIds()
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<string>();
            AddUnique(result, seen, VanillaVegetationEdits.GetEditedPrefabNames());
            AddUnique(result, seen, VanillaPrefabVegetationDefinitions.GetEditedPrefabNames());
            return result;
        }

        private static void AddUnique(List<string> result, HashSet<string> seen, IEnumerable<string> source)
        {
            if (source == null) return;
            foreach (var item in source)
            {
                if (string.IsNullOrEmpty(item) || !seen.Add(item)) continue;
                result.Add(item);
            }
        }

        /// <summary>
        /// Reflection bridge that caches the Extra dictionary field and the clearArea and
        /// clearRadius fields of its value type. Each of the three one-time flags below limits its
        /// message to a single log per process.
        /// </summary>
        private static class ExpandWorldClearAreaCompat
        {
            private static bool _successLogged;
            private static bool _warningLogged;
            private static bool _unavailableLogged;
            /// <summary>
            /// Assembly count at the last lookup. An Unavailable result is retried only when this
            /// count changes.
            /// </summary>
            private static int _lastAssemblyCount = -1;

            /// <summary>
            /// Ready and Broken are final. Unavailable is rechecked when the number of loaded
            /// assemblies changes.
            /// </summary>
            private enum CompatState
            {
                Unknown,
                Unavailable,
                Ready,
                Broken
            }

            private static CompatState _state = CompatState.Unknown;
            private static System.Reflection.FieldInfo _extraField;
            private static Type _extraType;
            private static System.Reflection.FieldInfo _clearAreaField;
            private static System.Reflection.FieldInfo _clearRadiusField;

            public static void Apply(List<ZoneSystem.ZoneVegetation> vegetations)
            {
                if (vegetations == null || vegetations.Count == 0) return;

                try
                {
                    if (!EnsureResolved()) return;

                    // Read as a non-generic IDictionary, so the plugin's key and value types need
                    // no compile-time reference. The cast gives null if the field holds no
                    // dictionary yet.
                    var raw = _extraField.GetValue(null) as System.Collections.IDictionary;
                    if (raw == null)
                    {
                        ModLog.Debug("ExpandWorldCompat", "Expand World Data VegetationSpawning.Extra is not initialized yet; clear-area sync skipped for this pass.");
                        return;
                    }

                    var restored = 0;
                    for (var i = 0; i < vegetations.Count; i++)
                    {
                        var veg = vegetations[i];
                        if (veg == null) continue;

                        VegetationClearAreaSettings settings;
                        // Only records registered with a clear area or a positive radius are
                        // touched. Other entries in Extra are left as they are.
                        if (!VegetationClearAreaRegistry.TryGet(veg, out settings)) continue;

                        // Reuses an existing record so its other fields are kept. Otherwise it
                        // creates one through the type's parameterless constructor, even a
                        // non-public one.
                        var extra = raw.Contains(veg)
                            ? raw[veg]
                            : Activator.CreateInstance(_extraType, nonPublic: true);

                        if (extra == null) continue;
                        _clearAreaField.SetValue(extra, settings.ClearArea);
                        _clearRadiusField.SetValue(extra, settings.ClearRadius);
                        // Writing back is what stores a newly created record, and it also stores
                        // the changed copy if the value type is a struct.
                        raw[veg] = extra;
                        restored++;
                    }

                    // Success is logged once, and only after a pass that changed at least one
                    // record.
                    if (!_successLogged && restored > 0)
                    {
                        _successLogged = true;
                        ModLog.DiagnosticInfo("Vegetation", "Restored clearArea/clearRadius for " + restored + " vegetation records through Expand World Data.");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception disables the bridge for the rest of the process, since nothing
                    // resets the Broken state.
                    MarkBroken("clear-area compatibility failed: " + ex.GetType().Name + ": " + ex.Message);
                }
            }

            private static bool EnsureResolved()
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (_state == CompatState.Ready) return true;
                if (_state == CompatState.Broken) return false;
                // No new assemblies have loaded since the last miss, so a rescan could find
                // nothing new and is skipped.
                if (_state == CompatState.Unavailable && _lastAssemblyCount == assemblies.Length) return false;

                _lastAssemblyCount = assemblies.Length;
                Type vegetationSpawning = null;
                var expandWorldLoaded = false;
                for (var i = 0; i < assemblies.Length; i++)
                {
                    var asm = assemblies[i];
                    if (asm == null) continue;
                    var asmName = asm.GetName().Name;
                    // A name match alone marks the plugin as loaded. This lets the code tell "not
                    // installed" (Unavailable, quiet) from "installed but type not found" (Broken,
                    // warning).
                    if (!string.IsNullOrEmpty(asmName)
                        && asmName.IndexOf("ExpandWorldData", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        expandWorldLoaded = true;
                    }

                    // Two namespaces are tried, and the loop stops at the first assembly that has
                    // either type.
                    vegetationSpawning = asm.GetType("ExpandWorldData.Vegetation.VegetationSpawning", false)
                        ?? asm.GetType("ExpandWorldData.VegetationSpawning", false);
                    if (vegetationSpawning != null)
                    {
                        expandWorldLoaded = true;
                        break;
                    }
                }

                if (vegetationSpawning == null)
                {
                    if (!expandWorldLoaded)
                    {
                        _state = CompatState.Unavailable;
                        if (!_unavailableLogged)
                        {
                            _unavailableLogged = true;
                            ModLog.Debug("ExpandWorldCompat", "Expand World Data is not loaded; vegetation clear-area compatibility is not needed.");
                        }
                        return false;
                    }

                    MarkBroken("Expand World Data is loaded but VegetationSpawning type was not found.");
                    return false;
                }

                _extraField = vegetationSpawning.GetField(
                    "Extra",
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Static);
                if (_extraField == null)
                {
                    MarkBroken("Expand World Data VegetationSpawning.Extra field not found.");
                    return false;
                }

                // Extra must be a two-argument generic type. Its second argument is taken as the
                // per-vegetation record type.
                var genericArgs = _extraField.FieldType.GetGenericArguments();
                if (genericArgs == null || genericArgs.Length != 2)
                {
                    MarkBroken("Unexpected Expand World Data VegetationSpawning.Extra dictionary type.");
                    return false;
                }

                _extraType = genericArgs[1];
                _clearAreaField = _extraType.GetField(
                    "clearArea",
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance);
                _clearRadiusField = _extraType.GetField(
                    "clearRadius",
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance);

                if (_clearAreaField == null || _clearRadiusField == null)
                {
                    MarkBroken("Expand World Data clearArea/clearRadius fields not found.");
                    return false;
                }

                _state = CompatState.Ready;
                return true;
            }

            /// <summary>
            /// Broken is set on every call, but the warning is written only on the first.
            /// </summary>
            private static void MarkBroken(string message)
            {
                _state = CompatState.Broken;
                if (_warningLogged) return;
                _warningLogged = true;
                ModLog.Warning("RalneZo: " + message + " Vegetation clear-area spacing compatibility is disabled.");
            }
        }
    }
}
