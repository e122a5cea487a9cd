/*
 * Rewrites placement settings on the game's ZoneSystem location records in two independent passes.
 * editLocations indexes the given list by prefab name plus normalized alt-biome parent and
 * overwrites every placement field from the static Patches table. It turns distance fractions into
 * meters with a world radius read by reflection from a world-size mod, or a 15000 fallback.
 * ApplyNativeDirectives indexes by prefab name alone and writes only the fields each
 * NativeDirectives entry sets, then widens placement for the release IDs and raises terrain and
 * vegetation limits for five sparse locations. RemoveReleaseLocationAltBlocks strips those same
 * release IDs from alt-biome block lists, and the static getters report which names the tables
 * cover.
 */
namespace Brivovel.Locations
{
    using System;
    using System.Collections.Generic;
    using Brivovel.Core.Compatibility;
    using Brivovel.Core.Diagnostics;
    using UnityEngine;
    using static ZoneSystem;

    /// <summary>
    /// Holds no instance state. The two instance methods, editLocations and ApplyNativeDirectives,
    /// read only the static tables below and edit the ZoneLocation objects handed to them in place,
    /// so any instance behaves the same. Their name sets do not overlap: release and directive
    /// names such as SwampHut1_1 or HotSpring2 never appear in Patches, so the two passes do not
    /// write to the same record by name.
    /// </summary>
    public class LocationBuilder
    {
        /// <summary>
        /// Public, mutable and shared by every caller. The code here only reads it, in
        /// GetKnownLocationIds, where null entries and entries with an empty m_prefabName are
        /// skipped. editLocations and ApplyNativeDirectives never consult it; they work only on the
        /// list they are given.
        /// </summary>
        public static readonly List<ZoneLocation> zoneLocations = new List<ZoneLocation>();
        /// <summary>
        /// Every prefab named in NativeDirectives, ReleaseLocationPlacementIds and the Relax calls
        /// appears in this array. A new directive, release ID or relaxation therefore needs a
        /// matching entry here to show up in GetAddableNativeLocationIds and GetKnownLocationIds.
        /// Matching elsewhere is ordinal and case-sensitive, so each spelling must equal the game's
        /// m_prefabName exactly.
        /// </summary>
        private static readonly string[] ManagedNativeLocationIds =
        {
            "DN_gammeltrollFrac01", "DN_gammeltrollFrac02", "TheHole01",
            "ShipWreck01_DN", "ShipWreck02_DN", "NorthVillage", "DN_Bossroom",
            "FrozenShip01_DN", "FrozenShip02_DN", "FrozenShip03_DN", "IcePond1",
            "NorthMemorialPlace", "MorkBorg", "DN_hut01", "Runestone_DeepNorth",
            "ShipSetting02", "ShipSetting03", "LumberCamp", "HotSpring1", "HotSpring2",
            "HotSpring3", "TheDarkestHole", "FimbulLocation01",
            "BearCave", "AncientUpgradeStation", "WoodVillage2",
            "GoblinHut01", "GoblinHut02", "GoblinHut03", "GoblinCamp2_1",
            "HalfBurried_ForestCrypt", "StoneTowerRuins05_leet",
            "StoneTowerRuins07_sunk", "StoneTowerRuins08_sunk", "StoneTowerRuins09_sunk",
            "StoneTowerRuins10_sunk", "SwampHut1_1", "SwampHut2_1", "SwampHut3_1",
            "TarPit1_1", "TarPit2_1", "TarPit3_1"
        };

        /// <summary>
        /// Each entry names one prefab and sets only the nullable fields it needs; unset fields
        /// leave the game's values untouched. The seven prefabs here are distinct, so each record
        /// is edited at most once per ApplyNativeDirectives call. For example, BearCave is enabled
        /// and its biome mask widened to four biomes, while TheDarkestHole is pinned to one unique,
        /// prioritized DeepNorth placement. The HotSpring entries only force m_enable on, which
        /// matters for HotSpring2 and HotSpring3 because Relax later skips disabled records.
        /// </summary>
        private static readonly NativeLocationDirective[] NativeDirectives =
        {
            new NativeLocationDirective("BearCave") { Biome = Heightmap.Biome.Meadows | Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains, Enabled = true },
            new NativeLocationDirective("HalfBurried_ForestCrypt") { Biome = Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains, Enabled = true, MinDistanceMeters = 500f, MinDistanceFromSimilarMeters = 600f },
            new NativeLocationDirective("FimbulLocation01") { Biome = Heightmap.Biome.DeepNorth, Enabled = true, Quantity = 50 },
            new NativeLocationDirective("TheDarkestHole") { Biome = Heightmap.Biome.DeepNorth, Enabled = true, Quantity = 1, Prioritized = true, Unique = true },
            new NativeLocationDirective("HotSpring1") { Enabled = true },
            new NativeLocationDirective("HotSpring2") { Enabled = true },
            new NativeLocationDirective("HotSpring3") { Enabled = true }
        };

        /// <summary>
        /// Ordinal set, so lookups are exact and case-sensitive. Membership is the only test
        /// IsReleaseLocationPlacementId makes, and that method gates both
        /// RestoreReleaseLocationPlacement and RemoveReleaseLocationAltBlocks. Adding a name here
        /// therefore widens that location's placement rules and also removes it from every
        /// alt-biome block list. The names carry suffixes such as _1, _sunk or _leet and so differ
        /// from the Patches names, for example SwampHut1_1 against SwampHut1.
        /// </summary>
        private static readonly HashSet<string> ReleaseLocationPlacementIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "WoodVillage2",
            "StoneTowerRuins07_sunk", "StoneTowerRuins08_sunk", "StoneTowerRuins09_sunk",
            "StoneTowerRuins10_sunk", "SwampHut1_1", "SwampHut2_1", "SwampHut3_1",
            "StoneTowerRuins05_leet", "GoblinCamp2_1", "GoblinHut01", "GoblinHut02",
            "GoblinHut03", "TarPit1_1", "TarPit2_1", "TarPit3_1"
        };

        /// <summary>
        /// Returns only IDs that correspond to edits applied by this mod.
        /// </summary>
        public static List<string> GetEditedVanillaLocationIds()
        {
            // Capacity is the table length, an upper bound on the result, because duplicates and
            // empty prefabs are dropped.
            var result = new List<string>(Patches.Length);
            // Tracks names already emitted. HashSet.Add returns false for a repeat, which keeps
            // the first occurrence and preserves table order in the result.
            var set = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < Patches.Length; i++)
            {
                LocationPatch patch = Patches[i];
                // Skips null entries and empty prefab names. Each distinct Prefab is returned
                // whether or not editLocations ever found it in a game list, and disabled entries
                // such as the Dev ones are included, because only the static table is read.
                // AltBiomeParent is ignored here, so two patches for one prefab under different
                // parents would report one ID.
                if (patch != null && !string.IsNullOrEmpty(patch.Prefab) && set.Add(patch.Prefab))
                    result.Add(patch.Prefab);
            }
            // A fresh list is built on each call, so callers may modify it without affecting later
            // calls.
            return result;
        }

        /// <summary>
        /// Uses the same first-occurrence dedup as GetEditedVanillaLocationIds, applied to
        /// ManagedNativeLocationIds. Result order follows the array, and a new list is built on
        /// every call.
        /// </summary>
        public static List<string> GetAddableNativeLocationIds()
        {
            var set = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<string>();
            for (int i = 0; i < ManagedNativeLocationIds.Length; i++)
            {
                string id = ManagedNativeLocationIds[i];
                // Null or empty IDs are dropped, and a repeated ID keeps its first position.
                if (!string.IsNullOrEmpty(id) && set.Add(id))
                    result.Add(id);
            }
            return result;
        }

        /// <summary>
        /// Includes mod-owned vanilla overrides, managed native locations and registered zone locations.
        /// </summary>
        internal static HashSet<string> GetKnownLocationIds()
        {
            // Ordinal set that merges three sources. An ID found in more than one source collapses
            // into one entry, and the caller cannot tell which source it came from.
            var result = new HashSet<string>(StringComparer.Ordinal);
            // Reuses the patch-ID getter, so its null, empty and duplicate filtering also applies
            // to the Patches portion.
            List<string> edited = GetEditedVanillaLocationIds();
            for (int i = 0; i < edited.Count; i++) result.Add(edited[i]);
            // Added as they stand. Overlaps with the patch IDs, or repeats within the array, are
            // absorbed by the set.
            for (int i = 0; i < ManagedNativeLocationIds.Length; i++) result.Add(ManagedNativeLocationIds[i]);
            for (int i = 0; i < zoneLocations.Count; i++)
            {
                ZoneLocation location = zoneLocations[i];
                // Registered zone locations contribute only records with a non-empty prefab name.
                // Nulls are skipped, so a partly filled zoneLocations list is tolerated.
                if (location != null && !string.IsNullOrEmpty(location.m_prefabName))
                    result.Add(location.m_prefabName);
            }
            return result;
        }

        /// <summary>
        /// Selective pass over the game's own location list. It writes only what each directive
        /// specifies, then applies the release placement reset and the sparse relaxations. Step
        /// order matters: Relax skips records whose m_enable is false, so the directives must first
        /// turn on HotSpring2, HotSpring3 and FimbulLocation01. verbose controls only logging; the
        /// edits are the same either way.
        /// </summary>
        public void ApplyNativeDirectives(List<ZoneLocation> locationList, bool verbose = true)
        {
            // A null or empty list returns silently and touches nothing, without the warning
            // editLocations logs in the same case.
            if (locationList == null || locationList.Count == 0) return;
            // Keyed by prefab name only, ignoring any alt-biome parent, unlike the composite key
            // editLocations uses.
            var byName = new Dictionary<string, ZoneLocation>(StringComparer.Ordinal);
            for (int i = 0; i < locationList.Count; i++)
            {
                ZoneLocation location = locationList[i];
                // The first record with a given name wins, and later duplicates are ignored
                // without a log, so directives and relaxations touch only that first record.
                // RestoreReleaseLocationPlacement, by contrast, walks the whole list and edits
                // every matching copy.
                if (location != null && !string.IsNullOrEmpty(location.m_prefabName) && !byName.ContainsKey(location.m_prefabName))
                    byName.Add(location.m_prefabName, location);
            }
            // Counts directives applied plus alt-parent clears from the release pass; relaxations
            // and the other release edits are not counted. Example: all seven directives found,
            // plus two release records that carried a parent, gives 9.
            int applied = 0;
            for (int i = 0; i < NativeDirectives.Length; i++)
            {
                NativeLocationDirective directive = NativeDirectives[i];
                // A directive whose prefab is not in the list is skipped, so one missing location
                // never stops the remaining directives.
                if (!byName.TryGetValue(directive.Prefab, out ZoneLocation location))
                {
                    if (verbose)
                        ModLog.Warning("LocationBuilder: managed native location not found: " + directive.Prefab);
                    continue;
                }
                // Writes straight into the record from locationList, since byName holds the same
                // references.
                directive.Apply(location);
                applied++;
            }
            // The release pass gets the full list rather than byName, so duplicate records are all
            // reset. Its return value is the number of parent clears only.
            applied += RestoreReleaseLocationPlacement(locationList);
            // Runs last, so it sees the m_enable values the directives just set, and its terrain
            // and vegetation floors are applied over whatever the directives left.
            ApplySparseLocationPlacementRelaxations(byName);
            if (verbose)
                ModLog.DiagnosticInfo("Locations", "Applied selective native location directives: " + applied);
        }

        internal static bool IsReleaseLocationPlacementId(string prefabName)
        {
            // Null or empty names are rejected up front, so callers can pass a raw m_prefabName or
            // block-list entry without checking it first; the rest is an exact ordinal membership
            // test.
            return !string.IsNullOrEmpty(prefabName) && ReleaseLocationPlacementIds.Contains(prefabName);
        }

        /// <summary>
        /// Widens placement constraints on every enabled record in the list whose name is a release
        /// ID, duplicates included. Disabled records are skipped entirely, so this never enables
        /// anything. The return value counts only records whose alt-biome parent was cleared, and
        /// that is the figure ApplyNativeDirectives adds to its tally.
        /// </summary>
        private static int RestoreReleaseLocationPlacement(List<ZoneLocation> locationList)
        {
            int edits = 0;
            for (int i = 0; i < locationList.Count; i++)
            {
                ZoneLocation location = locationList[i];
                // Null entries, disabled records and names outside ReleaseLocationPlacementIds
                // pass through unchanged.
                if (location == null || !location.m_enable || !IsReleaseLocationPlacementId(location.m_prefabName))
                    continue;
                // A record for which AltBiomeCompat reports a non-empty parent has null handed to
                // SetParent and is counted. Records with no parent are still widened below but are
                // not counted.
                if (!string.IsNullOrEmpty(AltBiomeCompat.GetParent(location)))
                {
                    AltBiomeCompat.SetParent(location, null);
                    edits++;
                }
                // An empty biome mask is filled in; any existing mask is kept. Names starting with
                // Goblin or TarPit get Plains, WoodVillage2 gets Meadows, and every other name
                // gets Swamp. Example: GoblinHut02 and TarPit3_1 become Plains,
                // StoneTowerRuins07_sunk and SwampHut2_1 become Swamp, and StoneTowerRuins05_leet
                // also falls to Swamp because it matches neither prefix nor WoodVillage2.
                if (location.m_biome == Heightmap.Biome.None)
                {
                    string prefab = location.m_prefabName;
                    location.m_biome = prefab.StartsWith("Goblin", StringComparison.Ordinal) || prefab.StartsWith("TarPit", StringComparison.Ordinal)
                        ? Heightmap.Biome.Plains
                        : prefab == "WoodVillage2" ? Heightmap.Biome.Meadows : Heightmap.Biome.Swamp;
                }
                // From here the same values are forced whatever the biome: every biome area, the
                // full 0 to 1 vegetation range, and no surrounding-vegetation or forest
                // requirement.
                location.m_biomeArea = Heightmap.BiomeArea.Everything;
                location.m_minimumVegetation = 0f;
                location.m_maximumVegetation = 1f;
                location.m_surroundCheckVegetation = false;
                location.m_inForest = false;
                // Raises the terrain tolerance to at least 18 without lowering a larger value:
                // 4.05 becomes 18 and 30 stays 30.
                location.m_maxTerrainDelta = Mathf.Max(location.m_maxTerrainDelta, 18f);
                // Keeps the minimum at or below the new maximum. Example: min 5 with max 4.05 ends
                // as max 18 and min 5, while min 25 with max 20 ends as max 20 and min 20.
                location.m_minTerrainDelta = Mathf.Min(location.m_minTerrainDelta, location.m_maxTerrainDelta);
                // Both center-distance limits are written as 0, the same values
                // LocationPatch.Apply writes for patched records. These writes are not counted in
                // the return value.
                location.m_minDistanceFromCenter = 0f;
                location.m_maxDistanceFromCenter = 0f;
            }
            return edits;
        }

        /// <summary>
        /// Static and separate from ApplyNativeDirectives, so the caller must invoke it on the
        /// ZoneSystem whose m_altBiomeLists should lose the release IDs. It walks every alt-biome
        /// list, every alt in it and every block-name entry, removing each name
        /// IsReleaseLocationPlacementId accepts. It logs one summary line only when something was
        /// removed.
        /// </summary>
        internal static void RemoveReleaseLocationAltBlocks(ZoneSystem zoneSystem)
        {
            // A null ZoneSystem or a null list collection makes this a no-op.
            if (zoneSystem == null || zoneSystem.m_altBiomeLists == null) return;
            int removed = 0;
            for (int i = 0; i < zoneSystem.m_altBiomeLists.Count; i++)
            {
                AltBiomeList list = zoneSystem.m_altBiomeLists[i];
                // Null lists, null alts and null name lists are skipped one by one, so a single
                // malformed entry does not stop the rest.
                if (list == null || list.m_alts == null) continue;
                for (int j = 0; j < list.m_alts.Count; j++)
                {
                    AltBiome alt = list.m_alts[j];
                    if (alt == null || alt.m_blockLocationNames == null) continue;
                    // Iterates backwards so that RemoveAt only shifts entries already visited.
                    // Example: with X, GoblinHut01, GoblinHut02, a forward loop that removed index
                    // 1 would move GoblinHut02 into index 1 and then step to index 2, skipping it;
                    // going backwards removes both.
                    for (int k = alt.m_blockLocationNames.Count - 1; k >= 0; k--)
                    {
                        if (!IsReleaseLocationPlacementId(alt.m_blockLocationNames[k])) continue;
                        alt.m_blockLocationNames.RemoveAt(k);
                        // Every removed entry counts, including repeats of one name within the
                        // same list.
                        removed++;
                    }
                }
            }
            if (removed > 0)
                ModLog.DiagnosticInfo("WorldGen", "Removed " + removed + " AltBiome location blocks for the scoped release placement overrides.");
        }

        private static void ApplySparseLocationPlacementRelaxations(Dictionary<string, ZoneLocation> byName)
        {
            // Five fixed relaxations. The float is the minimum terrain-delta tolerance the record
            // is raised to, and the flag also drops the surrounding-vegetation check. Lookup goes
            // through byName, which is keyed by prefab alone, so only the first record per name is
            // relaxed, and a missing name is skipped without a warning.
            Relax(byName, "NorthVillage", 22f, relaxSurroundVegetation: true);
            Relax(byName, "IcePond1", 12f, relaxSurroundVegetation: false);
            Relax(byName, "HotSpring2", 14f, relaxSurroundVegetation: false);
            Relax(byName, "HotSpring3", 18f, relaxSurroundVegetation: true);
            Relax(byName, "FimbulLocation01", 16f, relaxSurroundVegetation: false);
        }

        /// <summary>
        /// Only loosens limits, never tightens them: terrain tolerance and maximum vegetation are
        /// floored, minimum vegetation is reset to 0, and the surround check can only be switched
        /// off. Example for NorthVillage with m_maxTerrainDelta 10 and m_maximumVegetation 0.6:
        /// they end at 22 and 1, and m_surroundCheckVegetation becomes false.
        /// </summary>
        private static void Relax(Dictionary<string, ZoneLocation> byName, string id, float minimumTerrainTolerance, bool relaxSurroundVegetation)
        {
            // Missing, null or disabled records return early, so this never acts on a location the
            // directives left disabled.
            if (!byName.TryGetValue(id, out ZoneLocation location) || location == null || !location.m_enable) return;
            // Locations whose parent is owned by an AltBiome are left unchanged.
            if (!string.IsNullOrEmpty(AltBiomeCompat.GetParent(location))) return;
            // Mathf.Max keeps a larger existing value: HotSpring2 at 20 stays 20 rather than
            // dropping to 14.
            location.m_maxTerrainDelta = Mathf.Max(location.m_maxTerrainDelta, minimumTerrainTolerance);
            location.m_minimumVegetation = 0f;
            // Floors the maximum at 1 instead of assigning it, so a value above 1 already on the
            // record is left as it is.
            location.m_maximumVegetation = Mathf.Max(location.m_maximumVegetation, 1f);
            // When the flag is false the existing setting is kept, even if it is true.
            if (relaxSurroundVegetation) location.m_surroundCheckVegetation = false;
        }

        /// <summary>
        /// Full-state pass. For each entry in Patches it finds exactly one record by prefab and
        /// normalized alt-biome parent and overwrites every placement field LocationPatch carries.
        /// Missing and ambiguous keys are skipped, with a warning when verbose is set, and the
        /// remaining patches still apply. The world radius is resolved once before the loop, so
        /// every fraction-based distance in one call uses the same radius.
        /// </summary>
        public void editLocations(List<ZoneLocation> locationList, bool verbose = true)
        {
            // A null or empty list is reported only when verbose is set and changes nothing.
            if (locationList == null || locationList.Count == 0)
            {
                if (verbose)
                    ModLog.Warning("LocationBuilder: location list is empty.");
                return;
            }

            // byName keeps the first record per key; duplicates records each key seen more than
            // once, so the patch loop can refuse it.
            var byName = new Dictionary<string, ZoneLocation>(StringComparer.Ordinal);
            var duplicates = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < locationList.Count; i++)
            {
                ZoneLocation location = locationList[i];
                // Records without a prefab name cannot be keyed and are ignored.
                if (location == null || string.IsNullOrEmpty(location.m_prefabName)) continue;
                // Includes the record's current alt-biome parent, so one prefab under two parents
                // that normalize differently yields two distinct keys and is not treated as a
                // duplicate.
                string key = MakeLocationKey(location.m_prefabName, AltBiomeCompat.GetParent(location));
                // Only the second and later occurrences reach this branch. The first stays in
                // byName but is also blocked by the duplicate check in the patch loop.
                if (byName.ContainsKey(key)) duplicates.Add(key);
                else byName.Add(key, location);
            }
            // The reflection lookups run here once per call, not once per patch.
            float worldRadius = GetWorldRadius();
            int applied = 0;
            for (int i = 0; i < Patches.Length; i++)
            {
                LocationPatch patch = Patches[i];
                // A patch with no AltBiomeParent looks up the key built from an empty parent.
                // Every entry in Patches leaves it null, so all of them target records keyed that
                // way.
                string parent = patch.AltBiomeParent ?? string.Empty;
                string key = MakeLocationKey(patch.Prefab, parent);
                // An exact key match is required; a record of the same prefab that carries some
                // other parent is not used in its place.
                if (!byName.TryGetValue(key, out ZoneLocation location))
                {
                    if (verbose)
                        ModLog.Warning("LocationBuilder: location not found: " + key + ". No AltBiome fallback was used.");
                    continue;
                }
                // Checked after the lookup succeeds, so an ambiguous key is skipped even though
                // byName holds a record for it; neither copy is patched.
                if (duplicates.Contains(key))
                {
                    if (verbose) ModLog.Warning("LocationBuilder: duplicate location key '" + key + "'; refusing to patch an ambiguous record.");
                    continue;
                }
                // Overwrites the record wholesale. Fields the patch never set explicitly receive
                // the LocationPatch defaults.
                patch.Apply(location, worldRadius);
                applied++;
            }
            if (verbose)
                ModLog.Debug("Locations", "Applied full YAML-native location state: " + applied);
        }

        /// <summary>
        /// Builds the dictionary key used on both sides of the editLocations lookup. A null prefab
        /// becomes empty, and the parent always passes through AltBiomeCompat.NormalizeParent, so a
        /// patch parent and a record parent match whenever that method maps them to the same
        /// string. Example: prefab Crypt2 yields Crypt2 followed by |alt= and the normalized
        /// parent.
        /// </summary>
        private static string MakeLocationKey(string prefabName, string altBiomeParent)
        {
            return (prefabName ?? string.Empty) + "|alt=" + AltBiomeCompat.NormalizeParent(altBiomeParent);
        }

        /// <summary>
        /// Reads the actual world radius configured by supported world-size mods when present.
        /// Falls back to 15 km otherwise.
        /// </summary>
        public static float GetWorldRadius()
        {
            // Tries the three world-size type names in a fixed order and returns the first
            // positive radius found; the || operator stops at the first success, so later types
            // are not queried. Each failed attempt overwrites radius, which does no harm because
            // radius is returned only on success.
            if (TryReadWorldRadius("ExpandWorldData.WorldInfo, ExpandWorldData", out float radius) ||
                TryReadWorldRadius("ExpandWorldSize.WorldInfo, ExpandWorldSize", out radius) ||
                TryReadWorldRadius("ExpandWorld.WorldInfo, ExpandWorld", out radius))
                return radius;
            // Used when none of the types is loaded or none exposes a positive Radius.
            return FallbackWorldRadius;
        }

        /// <summary>
        /// Looks for a static member called Radius, public or not, on the named type: a property
        /// first, then a field. A value counts only when it converts to a float above zero, so a
        /// zero falls through to the field and then to the next candidate type.
        /// </summary>
        private static bool TryReadWorldRadius(string qualifiedTypeName, out float radius)
        {
            // Assigned before anything can fail; 0 is what a failed attempt reports through the
            // out parameter.
            radius = 0f;
            try
            {
                // With throwOnError false, an unloaded assembly or unknown type yields null
                // instead of an exception, which ends this attempt quietly, without a warning.
                Type type = Type.GetType(qualifiedTypeName, throwOnError: false);
                if (type == null) return false;
                // Static binding flags only, so an instance member named Radius would not be
                // found.
                System.Reflection.PropertyInfo property = type.GetProperty("Radius",
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Static);
                if (property != null)
                {
                    // Null target because the property is static.
                    object value = property.GetValue(null, null);
                    if (value != null)
                    {
                        // Convert.ToSingle accepts numeric values such as int or double; a value
                        // it cannot convert throws and lands in the catch below.
                        radius = Convert.ToSingle(value);
                        // A zero or negative result does not return; execution continues to the
                        // field lookup with radius still holding that value.
                        if (radius > 0f) return true;
                    }
                }
                // Reached when there is no Radius property or when it gave a non-positive value.
                System.Reflection.FieldInfo field = type.GetField("Radius",
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Static);
                if (field != null)
                {
                    object value = field.GetValue(null);
                    if (value != null)
                    {
                        radius = Convert.ToSingle(value);
                        if (radius > 0f) return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reflection and conversion failures are logged and swallowed, so GetWorldRadius
                // moves on to the next type instead of the exception propagating.
                ModLog.Warning("LocationBuilder: unable to read world radius from " + qualifiedTypeName + ": " + ex.Message);
            }
            // Reached after a caught exception, or when no member yielded a positive value.
            return false;
        }

        /// <summary>
        /// Sparse override: every setting is nullable, and Apply writes only those that have a
        /// value, so the game's own value survives for anything left null.
        /// </summary>
        private sealed class NativeLocationDirective
        {
            /// <summary>
            /// Compared by exact ordinal match against m_prefabName in ApplyNativeDirectives.
            /// </summary>
            internal readonly string Prefab;
            internal bool? Enabled;
            internal Heightmap.Biome? Biome;
            internal int? Quantity;
            internal bool? Prioritized;
            internal bool? Unique;
            /// <summary>
            /// When set, used as a floor for two fields at once rather than assigned.
            /// </summary>
            internal float? MinDistanceMeters;
            /// <summary>
            /// When set, assigned outright to m_minDistanceFromSimilar.
            /// </summary>
            internal float? MinDistanceFromSimilarMeters;

            internal NativeLocationDirective(string prefab) { Prefab = prefab; }
            /// <summary>
            /// Needs a non-null record; ApplyNativeDirectives guarantees that by indexing only
            /// non-null entries.
            /// </summary>
            internal void Apply(ZoneLocation location)
            {
                if (Enabled.HasValue) location.m_enable = Enabled.Value;
                if (Biome.HasValue) location.m_biome = Biome.Value;
                if (Quantity.HasValue) location.m_quantity = Quantity.Value;
                if (Prioritized.HasValue) location.m_prioritized = Prioritized.Value;
                if (Unique.HasValue) location.m_unique = Unique.Value;
                // Raises both m_minDistance and m_minDistanceFromCenter to at least the value
                // without lowering either. Example for HalfBurried_ForestCrypt at 500: an existing
                // 200 becomes 500, and an existing 800 stays 800.
                if (MinDistanceMeters.HasValue)
                {
                    location.m_minDistance = Mathf.Max(location.m_minDistance, MinDistanceMeters.Value);
                    location.m_minDistanceFromCenter = Mathf.Max(location.m_minDistanceFromCenter, MinDistanceMeters.Value);
                }
                // Unlike the distance floor, this replaces the existing value even when that value
                // is larger, so HalfBurried_ForestCrypt always ends at 600.
                if (MinDistanceFromSimilarMeters.HasValue)
                    location.m_minDistanceFromSimilar = MinDistanceFromSimilarMeters.Value;
            }
        }

        /// <summary>
        /// Full replacement state for one location. The field initializers are the values written
        /// when an entry in Patches does not set a field, so leaving a field out of an entry resets
        /// it to this default rather than keeping the game's value.
        /// </summary>
        private sealed class LocationPatch
        {
            public readonly string Prefab;
            public bool Enabled = true;
            /// <summary>
            /// The default mask is the nine flags in AllVanillaBiomes; an entry that wants fewer
            /// biomes must set Biome.
            /// </summary>
            public Heightmap.Biome Biome = AllVanillaBiomes;
            public Heightmap.BiomeArea BiomeArea = Heightmap.BiomeArea.Everything;
            /// <summary>
            /// Null both leaves the record's parent alone in Apply and makes editLocations look for
            /// the record keyed with an empty parent.
            /// </summary>
            public string AltBiomeParent = null;
            /// <summary>
            /// A patch that omits Quantity writes 0.
            /// </summary>
            public int Quantity = 0;
            public bool Prioritized = false;
            public bool CenterFirst = false;
            public bool Unique = false;
            /// <summary>
            /// Group and GroupMax are written as empty strings, not null, when a patch leaves them
            /// out.
            /// </summary>
            public string Group = "";
            public string GroupMax = "";
            /// <summary>
            /// Nullable absolute distances in meters. When set, each one takes precedence over the
            /// matching fraction and ignores the world radius.
            /// </summary>
            public float? MinDistanceMeters;
            public float? MaxDistanceMeters;
            /// <summary>
            /// Written to m_minDistanceFromSimilar and m_maxDistanceFromSimilar respectively; 0
            /// when omitted.
            /// </summary>
            public float MinDistanceFromSimilar = 0f;
            public float MaxDistanceFromSimilar = 0f;
            public bool IconAlways = false;
            public bool IconPlaced = false;
            public bool RandomRotation = false;
            public bool SlopeRotation = false;
            public bool SnapToWater = false;
            public float MinTerrainDelta = 0f;
            /// <summary>
            /// The default tolerance of 10 applies to every patch that does not set
            /// MaxTerrainDelta, such as CharredFortress or CharredStone_Spawner.
            /// </summary>
            public float MaxTerrainDelta = 10f;
            public bool InForest = false;
            /// <summary>
            /// Forest thresholds default to the 0 to 1 range.
            /// </summary>
            public float ForestTresholdMin = 0f;
            public float ForestTresholdMax = 1f;
            /// <summary>
            /// Fractions of the world radius, used when the matching meter value is null. A patch
            /// that sets neither MaxDistanceFraction nor MaxDistanceMeters, such as
            /// StoneHouse1_heath, therefore gets m_maxDistance 0.
            /// </summary>
            public float MinDistanceFraction = 0f;
            public float MaxDistanceFraction = 0f;
            public float MinAltitude = 0f;
            /// <summary>
            /// The altitude range defaults to 0 through 1000.
            /// </summary>
            public float MaxAltitude = 1000f;
            public float MinVegetation = 0f;
            public float MaxVegetation = 1f;
            public bool SurroundCheckVegetation = false;
            /// <summary>
            /// The surround-check distance of 20 and the 2 layers are written even when
            /// SurroundCheckVegetation is false.
            /// </summary>
            public float SurroundCheckDistance = 20f;
            public int SurroundCheckLayers = 2;
            public float SurroundBetterThanAverage = 0f;
            public float ExteriorRadius = 0f;
            /// <summary>
            /// Defaults to false, so each patch must opt in to ClearArea.
            /// </summary>
            public bool ClearArea = false;

            /// <summary>
            /// Prefab is fixed at construction; every other field is set by the object initializers
            /// in Patches.
            /// </summary>
            public LocationPatch(string prefab) { Prefab = prefab; }
            /// <summary>
            /// Writes every field unconditionally except the alt-biome parent, so applying the same
            /// patch twice leaves the same record state. worldRadius converts the distance
            /// fractions into meters.
            /// </summary>
            public void Apply(ZoneLocation location, float worldRadius)
            {
                location.m_enable = Enabled;
                location.m_biome = Biome;
                location.m_biomeArea = BiomeArea;
                // Only a non-null parent is passed to AltBiomeCompat.SetParent; a null one leaves
                // whatever parent the record already has.
                if (AltBiomeParent != null) AltBiomeCompat.SetParent(location, AltBiomeParent);
                location.m_quantity = Quantity;
                location.m_prioritized = Prioritized;
                location.m_centerFirst = CenterFirst;
                location.m_unique = Unique;
                location.m_group = Group;
                location.m_minDistanceFromSimilar = MinDistanceFromSimilar;
                location.m_iconAlways = IconAlways;
                location.m_iconPlaced = IconPlaced;
                location.m_randomRotation = RandomRotation;
                location.m_slopeRotation = SlopeRotation;
                location.m_snapToWater = SnapToWater;
                location.m_minTerrainDelta = MinTerrainDelta;
                location.m_maxTerrainDelta = MaxTerrainDelta;
                location.m_inForest = InForest;
                location.m_forestTresholdMin = ForestTresholdMin;
                location.m_forestTresholdMax = ForestTresholdMax;
                // Uses absolute meters when given, otherwise fraction times radius. Example: at
                // the 15000 fallback, Eikthyrnir gets 0.02 × 15000 = 300 for m_minDistance and
                // 0.08 × 15000 = 1200 for m_maxDistance; with a 20000 radius the same entry gives
                // 400 and 1600. Vendor_BlackForest uses 1500 and 5000 whatever the radius.
                location.m_minDistance = MinDistanceMeters.HasValue ? MinDistanceMeters.Value : MinDistanceFraction * worldRadius;
                // A MaxDistanceFraction of 1.05 at the fallback radius gives 15750, slightly
                // beyond the radius itself.
                location.m_maxDistance = MaxDistanceMeters.HasValue ? MaxDistanceMeters.Value : MaxDistanceFraction * worldRadius;
                // The center-distance limits are always zeroed; the patch has no fields for them.
                location.m_minDistanceFromCenter = 0f;
                location.m_maxDistanceFromCenter = 0f;
                location.m_minAltitude = MinAltitude;
                location.m_maxAltitude = MaxAltitude;
                location.m_minimumVegetation = MinVegetation;
                location.m_maximumVegetation = MaxVegetation;
                location.m_maxDistanceFromSimilar = MaxDistanceFromSimilar;
                location.m_groupMax = GroupMax;
                // The surround-check fields are copied as given, even when the check itself is
                // switched off.
                location.m_surroundCheckVegetation = SurroundCheckVegetation;
                location.m_surroundCheckDistance = SurroundCheckDistance;
                location.m_surroundCheckLayers = SurroundCheckLayers;
                location.m_surroundBetterThanAverage = SurroundBetterThanAverage;
                location.m_exteriorRadius = ExteriorRadius;
                location.m_clearArea = ClearArea;
            }
        }

        /// <summary>
        /// Default Biome for LocationPatch, the OR of nine biome flags. Entries that set no Biome,
        /// such as DevHouseStart and DevWallAsh, receive this mask even though they are disabled.
        /// </summary>
        private static readonly Heightmap.Biome AllVanillaBiomes =
            Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Swamp |
            Heightmap.Biome.Mountain | Heightmap.Biome.Plains | Heightmap.Biome.AshLands |
            Heightmap.Biome.DeepNorth | Heightmap.Biome.Ocean | Heightmap.Biome.Mistlands;

        /// <summary>
        /// Returned by GetWorldRadius when no world-size type supplies a positive radius; it then
        /// scales every MinDistanceFraction and MaxDistanceFraction in Patches.
        /// </summary>
        private const float FallbackWorldRadius = 15000f;

        /// <summary>
        /// Applied in array order by editLocations and reported in that order by
        /// GetEditedVanillaLocationIds. Anything an entry does not name falls back to the
        /// LocationPatch default. Example: Greydwarf_camp1, with MinDistanceFraction 0 and
        /// MaxDistanceFraction 1.05, ends with m_minDistance 0 and m_maxDistance 15750 at the
        /// fallback radius. The Dev entries set Enabled false and Quantity 0, switching those
        /// records off, and the ShipWreck entries pair SnapToWater with a MaxAltitude of 10.
        /// </summary>
        private static readonly LocationPatch[] Patches =
        {
            new LocationPatch("StoneCircle") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.DeepNorth, Quantity = 47, Prioritized = true, MinDistanceFromSimilar = 170.0f, RandomRotation = true, MaxTerrainDelta = 4.05f, ForestTresholdMin = 1.0f, ForestTresholdMax = 5.0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178.0f, ExteriorRadius = 16.0f, ClearArea = true },
            new LocationPatch("StartTemple") { Enabled = true, Biome = Heightmap.Biome.Meadows, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 1, Prioritized = true, CenterFirst = true, IconAlways = true, MaxTerrainDelta = 3.0f, InForest = true, ForestTresholdMin = 1.0f, ForestTresholdMax = 5.0f, MaxDistanceFraction = 1f, MinAltitude = 3f, MaxAltitude = 178.0f, ExteriorRadius = 25f, ClearArea = true },
            new LocationPatch("Eikthyrnir") { Enabled = true, Biome = Heightmap.Biome.Meadows, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 10, Prioritized = true, Unique = true, Group = "bossarena", RandomRotation = true, MaxTerrainDelta = 3.0f, ForestTresholdMin = 1.0f, ForestTresholdMax = 5.0f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 0.08f, MinAltitude = 1.0f, MaxAltitude = 178f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("GoblinKing") { Enabled = true, Biome = Heightmap.Biome.Plains, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 10, Prioritized = true, Unique = true, Group = "bossarena", MinDistanceFromSimilar = 500.0f, RandomRotation = true, MaxTerrainDelta = 4.0f, ForestTresholdMin = 1.0f, ForestTresholdMax = 5.0f, MinDistanceFraction = 0.3f, MaxDistanceFraction = 0.7f, MinAltitude = 1.0f, MaxAltitude = 58f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("Greydwarf_camp1") { Enabled = true, Biome = Heightmap.Biome.BlackForest, Quantity = 366, Prioritized = true, Group = "LPA_Greydwarf_camp1", MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 20f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("Runestone_Greydwarfs") { Enabled = true, Biome = Heightmap.Biome.BlackForest, Quantity = 42, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, ForestTresholdMin = 1f, ForestTresholdMax = 99f, MaxDistanceFraction = 0.2f, MinAltitude = 0f, MaxAltitude = 178.0f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Grave1") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 278, Prioritized = true, Group = "LPA_Grave1", MinDistanceFromSimilar = 48.0f, RandomRotation = true, MaxTerrainDelta = 25f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 2f, MaxAltitude = 31f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 12.04f, ClearArea = true },
            new LocationPatch("SwampRuin1") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 69, Prioritized = true, Group = "LPA_SwampRuin1", MinDistanceFromSimilar = 48.0f, RandomRotation = true, MaxTerrainDelta = 25f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 12f },
            new LocationPatch("SwampRuin2") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 69, Prioritized = true, Group = "LPA_SwampRuin2", MinDistanceFromSimilar = 48.0f, RandomRotation = true, MaxTerrainDelta = 25f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("FireHole") { MaxVegetation = 1f, MinVegetation = 0f, Prioritized = true, Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 154, Group = "FireHole", MinDistanceFromSimilar = 8.0f, RandomRotation = true, MaxTerrainDelta = 35f, MinAltitude = 0f, MaxAltitude = 178.0f, ExteriorRadius = 5f, ClearArea = true },
            new LocationPatch("Runestone_Draugr") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 85, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("GDKing") { Enabled = true, Biome = Heightmap.Biome.BlackForest, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 10, Prioritized = true, Unique = true, Group = "bossarena", MinDistanceFromSimilar = 500.0f, RandomRotation = true, MaxTerrainDelta = 5f, ForestTresholdMin = 1.0f, ForestTresholdMax = 5.0f, MinDistanceFraction = 0.1f, MaxDistanceFraction = 0.25f, MinAltitude = 1f, MaxAltitude = 178f, ExteriorRadius = 25f, ClearArea = true },
            new LocationPatch("Bonemass") { Enabled = true, Biome = Heightmap.Biome.Swamp, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 10, Prioritized = true, Unique = true, Group = "bossarena", MinDistanceFromSimilar = 500.0f, RandomRotation = true, MaxTerrainDelta = 4.0f, ForestTresholdMin = 1.0f, ForestTresholdMax = 5.0f, MinDistanceFraction = 0.15f, MaxDistanceFraction = 0.35f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 19.79f, ClearArea = true },
            new LocationPatch("Crypt2") { Enabled = true, Biome = Heightmap.Biome.Swamp|Heightmap.Biome.BlackForest|Heightmap.Biome.Mistlands, Quantity = 366, Prioritized = true, Group = "LPA_Crypt2", MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 20f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("Ruin1") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest, Quantity = 284, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.06f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 10.7f },
            new LocationPatch("Ruin2") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest, Quantity = 284, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.06f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 9.89f, ClearArea = true },
            new LocationPatch("StoneHouse1_heath") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 102, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 6f, ClearArea = true },
            new LocationPatch("StoneHouse2_heath") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 102, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 6f, ClearArea = true },
            new LocationPatch("StoneHouse5_heath") { Enabled = true, Biome = Heightmap.Biome.Plains|Heightmap.Biome.AshLands, Quantity = 123, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 1f, MaxAltitude = 74f, ExteriorRadius = 7f, ClearArea = true },
            new LocationPatch("StoneHouse3") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Mountain|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains|Heightmap.Biome.DeepNorth, Quantity = 304, MinDistanceFromSimilar = 136f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 6f },
            new LocationPatch("StoneHouse4") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Mountain|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains|Heightmap.Biome.DeepNorth, Quantity = 304, MinDistanceFromSimilar = 136f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 7f },
            new LocationPatch("Ruin3") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 79, Group = "Goblintower", MinDistanceFromSimilar = 435.2f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.29f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("GoblinCamp2") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 306, Prioritized = true, Group = "LPA_GoblinCamp2", MinDistanceFromSimilar = 102.0f, MaxTerrainDelta = 30f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 30f, ClearArea = true },
            new LocationPatch("StoneTower1") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 79, Group = "Goblintower", MinDistanceFromSimilar = 435.2f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.29f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 14f, ClearArea = true },
            new LocationPatch("StoneTower3") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 79, Prioritized = true, Group = "LPA_StoneTower3", MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 20f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 14f, ClearArea = true },
            new LocationPatch("StoneHenge1") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 10, Prioritized = true, Group = "Stonehenge", MinDistanceFromSimilar = 850f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 30f, ClearArea = true },
            new LocationPatch("StoneHenge2") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 10, Prioritized = true, Group = "Stonehenge", MinDistanceFromSimilar = 850f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 30f, ClearArea = true },
            new LocationPatch("StoneHenge3") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 10, Prioritized = true, Group = "Stonehenge", MinDistanceFromSimilar = 850f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 30f, ClearArea = true },
            new LocationPatch("StoneHenge4") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 10, Prioritized = true, Group = "Stonehenge", MinDistanceFromSimilar = 850f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 30f, ClearArea = true },
            new LocationPatch("StoneHenge5") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 35, Prioritized = true, Group = "Stonehenge", MinDistanceFromSimilar = 425f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 16f, ClearArea = true },
            new LocationPatch("StoneHenge6") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Mountain|Heightmap.Biome.Plains|Heightmap.Biome.DeepNorth, Quantity = 43, Prioritized = true, Group = "Stonehenge", MinDistanceFromSimilar = 425f, RandomRotation = true, MaxTerrainDelta = 6f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 16f, ClearArea = true },
            new LocationPatch("WoodHouse1") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse2") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse3") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 10f },
            new LocationPatch("WoodHouse4") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse5") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse6") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse7") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse8") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 119f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 10f },
            new LocationPatch("WoodHouse9") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse10") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 119f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse11") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("WoodHouse12") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 119f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 6f },
            new LocationPatch("WoodHouse13") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest, Quantity = 33, Prioritized = true, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 9f },
            new LocationPatch("WoodFarm1") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 44, Prioritized = true, Group = "woodvillage", MinDistanceFromSimilar = 153f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.05f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("WoodVillage1") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 48, Prioritized = true, Group = "woodvillage", MinDistanceFromSimilar = 425f, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.2f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("TrollCave02") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 323, MinDistanceFromSimilar = 217.6f, SlopeRotation = true, MinTerrainDelta = 5f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("SunkenCrypt4") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 366, Prioritized = true, Group = "SunkenCrypt", MinDistanceFromSimilar = 136.0f, IconPlaced = true, RandomRotation = true, MaxTerrainDelta = 5.4f, MinDistanceFraction = 0.06f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("Dolmen01") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.DeepNorth, Quantity = 158, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 3f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("Dolmen02") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.DeepNorth, Quantity = 158, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 3f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f },
            new LocationPatch("Dolmen03") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.DeepNorth, Quantity = 80, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 3f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 10f },
            new LocationPatch("Crypt3") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.BlackForest|Heightmap.Biome.Mistlands, Quantity = 366, MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 6f, MinDistanceFraction = 0.03f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 11f, ClearArea = true },
            new LocationPatch("Crypt4") { Enabled = true, Biome = Heightmap.Biome.BlackForest|Heightmap.Biome.Plains|Heightmap.Biome.DeepNorth, Quantity = 366, MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 3f, MinDistanceFraction = 0.06f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 18f },
            new LocationPatch("InfestedTree01") { Enabled = true, Biome = Heightmap.Biome.Swamp|Heightmap.Biome.Mistlands, Quantity = 366, Group = "InfestedTree", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 5f },
            new LocationPatch("SwampHut1") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 79, Group = "Swamphut", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.1f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 8f },
            new LocationPatch("SwampHut2") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 79, Group = "Swamphut", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.1f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 8f },
            new LocationPatch("SwampHut3") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 79, Group = "Swamphut", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.1f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 8f },
            new LocationPatch("SwampHut4") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 79, Group = "Swamphut", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.05f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 8f },
            new LocationPatch("SwampHut5") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 43, Prioritized = true, Group = "Swamphut", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.1f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("SwampWell1") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 62, Prioritized = true, MinDistanceFromSimilar = 870.4f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.12f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 10f },
            new LocationPatch("StoneTowerRuins04") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 125, Group = "Mountainruin", MinDistanceFromSimilar = 187f, RandomRotation = true, SlopeRotation = true, MinTerrainDelta = 6f, MaxTerrainDelta = 40f, MinDistanceFraction = 0.15f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 12.28f, ClearArea = true },
            new LocationPatch("StoneTowerRuins05") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.Plains|Heightmap.Biome.DeepNorth, Quantity = 135, Group = "Mountainruin", MinDistanceFromSimilar = 187f, RandomRotation = true, SlopeRotation = true, MinTerrainDelta = 6f, MaxTerrainDelta = 40f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 22f, ClearArea = true },
            new LocationPatch("StoneTowerRuins03") { Enabled = true, Biome = Heightmap.Biome.Swamp|Heightmap.Biome.BlackForest, Quantity = 115, Group = "Stonetowerruins", MinDistanceFromSimilar = 170f, RandomRotation = true, MaxTerrainDelta = 3f, MinDistanceFraction = 0.04f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 9f, ClearArea = true },
            new LocationPatch("StoneTowerRuins07") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Swamp|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 119, Group = "Stonetowerruins", MinDistanceFromSimilar = 170f, RandomRotation = true, MaxTerrainDelta = 3f, MinDistanceFraction = 0.075f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 9f, ClearArea = true },
            new LocationPatch("StoneTowerRuins08") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Swamp|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 119, Group = "Stonetowerruins", MinDistanceFromSimilar = 170f, RandomRotation = true, MaxTerrainDelta = 3f, MinDistanceFraction = 0.075f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 9f, ClearArea = true },
            new LocationPatch("StoneTowerRuins09") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Swamp|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 119, Group = "Stonetowerruins", MinDistanceFromSimilar = 170f, RandomRotation = true, MaxTerrainDelta = 3f, MinDistanceFraction = 0.075f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 7f, ClearArea = true },
            new LocationPatch("StoneTowerRuins10") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Swamp|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 119, Group = "Stonetowerruins", MinDistanceFromSimilar = 170f, RandomRotation = true, MaxTerrainDelta = 3f, MinDistanceFraction = 0.075f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 7f, ClearArea = true },
            new LocationPatch("Vendor_BlackForest") { Enabled = true, Biome = Heightmap.Biome.BlackForest, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 5, Prioritized = true, Unique = true, MinDistanceFromSimilar = 100.0f, IconPlaced = true, RandomRotation = true, MaxTerrainDelta = 2f, MinDistanceMeters = 1500f, MaxDistanceMeters = 5000f, MinAltitude = 1.0f, MaxAltitude = 178f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("ShipSetting01") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.Plains|Heightmap.Biome.DeepNorth, Quantity = 163, MinDistanceFromSimilar = 272f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 24f },
            new LocationPatch("Dragonqueen") { Enabled = true, Biome = Heightmap.Biome.Mountain, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 10, Prioritized = true, Unique = true, Group = "bossarena", MinDistanceFromSimilar = 50.0f, RandomRotation = true, MaxTerrainDelta = 4f, MinDistanceFraction = 0.03f, MaxDistanceFraction = 0.7f, MinAltitude = 48f, MaxAltitude = 196f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("DrakeNest01") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 284, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 4.05f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 5f, ClearArea = true },
            new LocationPatch("Waymarker01") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 83, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 6f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 3f, ClearArea = true },
            new LocationPatch("Waymarker02") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 83, MinDistanceFromSimilar = 85f, RandomRotation = true, MaxTerrainDelta = 6f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 3f, ClearArea = true },
            new LocationPatch("AbandonedLogCabin02") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 54, Prioritized = true, Group = "Abandonedcabin", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 6f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 10.51f, ClearArea = true },
            new LocationPatch("AbandonedLogCabin03") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 54, Prioritized = true, Group = "LPA_AbandonedLogCabin03", MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 20f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("AbandonedLogCabin04") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 81, Group = "Abandonedcabin", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 6f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("MountainGrave01") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 248, MinDistanceFromSimilar = 272f, RandomRotation = true, MaxTerrainDelta = 6f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 5f, MaxAltitude = 196f, ExteriorRadius = 3.93f, ClearArea = true },
            new LocationPatch("DrakeLorestone") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 81, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 6f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 4f, ClearArea = true },
            new LocationPatch("MountainWell1") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 47, Prioritized = true, MinDistanceFromSimilar = 217.6f, RandomRotation = true, MaxTerrainDelta = 6f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 14f },
            new LocationPatch("ShipWreck01") { Enabled = true, Biome = Heightmap.Biome.All, Quantity = 91, Prioritized = true, Group = "Shipwreck", MinDistanceFromSimilar = 120f, RandomRotation = true, SlopeRotation = false, SnapToWater = true, MaxTerrainDelta = 18f, MinDistanceFraction = 0.00f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 10.00f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("ShipWreck02") { Enabled = true, Biome = Heightmap.Biome.All, Quantity = 91, Prioritized = true, Group = "Shipwreck", MinDistanceFromSimilar = 120f, RandomRotation = true, SlopeRotation = false, SnapToWater = true, MaxTerrainDelta = 18f, MinDistanceFraction = 0.00f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 10.00f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("ShipWreck03") { Enabled = true, Biome = Heightmap.Biome.All, Quantity = 91, Prioritized = true, Group = "Shipwreck", MinDistanceFromSimilar = 120f, RandomRotation = true, SlopeRotation = false, SnapToWater = true, MaxTerrainDelta = 18f, MinDistanceFraction = 0.00f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 10.00f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("ShipWreck04") { Enabled = true, Biome = Heightmap.Biome.All, Quantity = 91, Prioritized = true, Group = "Shipwreck", MinDistanceFromSimilar = 120f, RandomRotation = true, SlopeRotation = false, SnapToWater = true, MaxTerrainDelta = 18f, MinDistanceFraction = 0.00f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 10.00f, ExteriorRadius = 11f, ClearArea = true },
            new LocationPatch("Runestone_Meadows") { Enabled = true, Biome = Heightmap.Biome.Meadows, Quantity = 172, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Runestone_Boars") { Enabled = true, Biome = Heightmap.Biome.Meadows, Quantity = 103, Prioritized = true, Group = "LPA_Runestone_Boars", MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 20f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Runestone_Swamps") { Enabled = true, Biome = Heightmap.Biome.Swamp, Quantity = 154, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Runestone_Mountains") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 161, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 6f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Runestone_BlackForest") { Enabled = true, Biome = Heightmap.Biome.BlackForest, Quantity = 81, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Runestone_Plains") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 154, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, MaxTerrainDelta = 4.05f, MinAltitude = 0f, MaxAltitude = 58f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("DevHouse1") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 8f, ClearArea = false },
            new LocationPatch("DevHouse2") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 10.92f, ClearArea = false },
            new LocationPatch("DevHouse3") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 10.92f, ClearArea = false },
            new LocationPatch("DevWall1") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 10.32f, ClearArea = false },
            new LocationPatch("DevWall2") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 18f, ClearArea = false },
            new LocationPatch("DevFloor1") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 8f, ClearArea = false },
            new LocationPatch("DevGround1") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 8f, ClearArea = false },
            new LocationPatch("DevGround2") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 21.1f, ClearArea = false },
            new LocationPatch("DevHouse4") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 15f, ClearArea = false },
            new LocationPatch("DevHouse5") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 20f, ClearArea = false },
            new LocationPatch("DevDressingRoom") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("DevKitchen") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 14f, ClearArea = true },
            new LocationPatch("DevGarden") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("DevForge") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 25f, ClearArea = true },
            new LocationPatch("DevCombatRing") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 15f, ClearArea = true },
            new LocationPatch("DevCombatRange") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = false, MaxTerrainDelta = 2f, ExteriorRadius = 18f, ClearArea = true },
            new LocationPatch("CombatRuin01") { Enabled = true, Biome = Heightmap.Biome.Meadows|Heightmap.Biome.BlackForest|Heightmap.Biome.Plains, Quantity = 44, Prioritized = true, MinDistanceFromSimilar = 425f, RandomRotation = true, MaxTerrainDelta = 3f, InForest = true, ForestTresholdMin = 0.5f, MinDistanceFraction = 0.15f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 13f },
            new LocationPatch("BigRockClearing") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.BlackForest, Quantity = 36, Prioritized = true, Group = "LPA_BigRockClearing", MinDistanceFromSimilar = 68f, RandomRotation = true, MaxTerrainDelta = 30f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("TarPit1") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 139, Prioritized = true, Group = "LPA_TarPit1", MinDistanceFromSimilar = 64f, RandomRotation = true, MaxTerrainDelta = 30f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("TarPit2") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 139, Prioritized = true, Group = "LPA_TarPit2", MinDistanceFromSimilar = 64f, RandomRotation = true, MaxTerrainDelta = 30f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 25f, ClearArea = true },
            new LocationPatch("TarPit3") { Enabled = true, Biome = Heightmap.Biome.Plains, Quantity = 139, Prioritized = true, Group = "LPA_TarPit3", MinDistanceFromSimilar = 48f, RandomRotation = true, MaxTerrainDelta = 30f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 58f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 14f, ClearArea = true },
            new LocationPatch("MountainCave02") { Enabled = true, Biome = Heightmap.Biome.Mountain|Heightmap.Biome.DeepNorth, Quantity = 366, Group = "mountaincaves", MinDistanceFromSimilar = 217.6f, SlopeRotation = true, MaxTerrainDelta = 40f, ForestTresholdMax = 0f, MinDistanceFraction = 0.06f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 196f, ExteriorRadius = 15f, ClearArea = true },
            new LocationPatch("Mistlands_GuardTower1_new") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 78, Group = "Dvergr", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("Mistlands_GuardTower1_ruined_new") { Enabled = true, Biome = Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 112, Group = "Dvergr", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_GuardTower1_ruined_new2") { Enabled = true, Biome = Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 35, Prioritized = true, Group = "Dvergr", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_GuardTower2_new") { Enabled = true, Biome = Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 119, Group = "Dvergr", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("Mistlands_GuardTower3_new") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 55, Group = "Dvergr", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("Mistlands_GuardTower3_ruined_new") { Enabled = true, Biome = Heightmap.Biome.Mistlands, Quantity = 79, Prioritized = true, Group = "LPA_Mistlands_GuardTower3_ruined_new", MinDistanceFromSimilar = 68.0f, SlopeRotation = true, MaxTerrainDelta = 45f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_Lighthouse1_new") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 96, Group = "Dvergr", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, MaxTerrainDelta = 40f, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_Excavation1") { Enabled = true, Biome = Heightmap.Biome.Mistlands, Quantity = 63, Prioritized = true, Group = "LPA_Mistlands_Excavation1", MinDistanceFromSimilar = 68.0f, SlopeRotation = true, MaxTerrainDelta = 45f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_Excavation2") { Enabled = true, Biome = Heightmap.Biome.Mistlands, Quantity = 63, Prioritized = true, Group = "LPA_Mistlands_Excavation2", MinDistanceFromSimilar = 68.0f, SlopeRotation = true, MaxTerrainDelta = 45f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_Excavation3") { Enabled = true, Biome = Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 63, Prioritized = true, Group = "Excavation", MinDistanceFromSimilar = 81.6f, SlopeRotation = true, MaxTerrainDelta = 6.75f, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 17f, ClearArea = true },
            new LocationPatch("Mistlands_Harbour1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 178, Group = "Harbour", MinDistanceFromSimilar = 552.5f, SlopeRotation = true, SnapToWater = true, MinTerrainDelta = 2f, MaxTerrainDelta = 20f, ForestTresholdMax = 0f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 8f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_Viaduct1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 110, Group = "Harbour", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, MinTerrainDelta = 2f, MaxTerrainDelta = 40f, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.32f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("Mistlands_Viaduct2") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 110, Group = "Harbour", MinDistanceFromSimilar = 127.5f, RandomRotation = true, MinTerrainDelta = 4f, MaxTerrainDelta = 40f, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.32f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Mistlands_RockSpire1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 200, Prioritized = true, MinDistanceFromSimilar = 255.0f, RandomRotation = true, MaxTerrainDelta = 45f, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.32f, ExteriorRadius = 4f },
            new LocationPatch("Mistlands_Giant1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 340, Prioritized = true, Group = "LPA_Mistlands_Giant1", MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 20f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 11f },
            new LocationPatch("Mistlands_Giant2") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 115, Prioritized = true, Group = "Giant", MinDistanceFromSimilar = 217.6f, RandomRotation = true, MaxTerrainDelta = 5.4f, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 10f },
            new LocationPatch("Mistlands_DvergrTownEntrance1") { Enabled = true, Biome = Heightmap.Biome.Mistlands, Quantity = 185, Prioritized = true, Group = "LPA_Mistlands_DvergrTownEntrance1", MinDistanceFromSimilar = 68.0f, SlopeRotation = true, MinTerrainDelta = 5f, MaxTerrainDelta = 45f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 20f, ClearArea = true },
            new LocationPatch("Mistlands_DvergrTownEntrance2") { Enabled = true, Biome = Heightmap.Biome.Mistlands, Quantity = 185, Prioritized = true, Group = "LPA_Mistlands_DvergrTownEntrance2", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, MaxTerrainDelta = 45f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 1.15f, MinDistanceFraction = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("Mistlands_DvergrBossEntrance1") { Enabled = true, Biome = Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 10, Prioritized = true, Unique = true, Group = "bossarena", MinDistanceFromSimilar = 500f, SlopeRotation = true, MaxTerrainDelta = 40f, ForestTresholdMax = 0f, MinDistanceFraction = 0.55f, MaxDistanceFraction = 0.85f, MinAltitude = 1.0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.62f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("Mistlands_RoadPost1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 366, Group = "MistlandsRoadPosts", MinDistanceFromSimilar = 127.5f, RandomRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 6f, ClearArea = true },
            new LocationPatch("Mistlands_StatueGroup1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 190, Group = "MistlandsStatues", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 16f, ClearArea = true },
            new LocationPatch("Mistlands_Statue1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 190, Group = "MistlandsStatues", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 6f, ClearArea = true },
            new LocationPatch("Mistlands_Statue2") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 190, Group = "MistlandsStatues", MinDistanceFromSimilar = 108.8f, SlopeRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 6f, ClearArea = true },
            new LocationPatch("Mistlands_Swords1") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 54, Prioritized = true, Group = "GiantArmor", MinDistanceFromSimilar = 217.6f, RandomRotation = true, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("Mistlands_Swords2") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 54, Prioritized = true, Group = "GiantArmor", MinDistanceFromSimilar = 217.6f, RandomRotation = true, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("Mistlands_Swords3") { Enabled = true, Biome = Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 54, Prioritized = true, Group = "GiantArmor", MinDistanceFromSimilar = 217.6f, RandomRotation = true, ForestTresholdMax = 0f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 0.42f, ExteriorRadius = 8f, ClearArea = true },
            new LocationPatch("Runestone_Mistlands") { Enabled = true, Biome = Heightmap.Biome.Mistlands, Quantity = 85, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, SlopeRotation = true, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 178f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("Hildir_cave") { Enabled = true, Biome = Heightmap.Biome.Mountain, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 3, Prioritized = true, MinDistanceFromSimilar = 2000.0f, IconPlaced = true, SlopeRotation = true, MaxTerrainDelta = 40f, ForestTresholdMax = 0f, MinDistanceFraction = 0.1f, MaxDistanceFraction = 0.8f, MinAltitude = 48f, MaxAltitude = 196f, ExteriorRadius = 15f, ClearArea = true },
            new LocationPatch("Hildir_camp") { Enabled = true, Biome = Heightmap.Biome.Meadows, Quantity = 5, Prioritized = true, Unique = true, MinDistanceFromSimilar = 100.0f, IconPlaced = true, RandomRotation = true, MaxTerrainDelta = 2f, MinDistanceMeters = 1500f, MaxDistanceMeters = 5000f, MinAltitude = 1.0f, MaxAltitude = 178f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("Hildir_crypt") { Enabled = true, Biome = Heightmap.Biome.BlackForest, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 3, Prioritized = true, MinDistanceFromSimilar = 3000.0f, IconPlaced = true, RandomRotation = true, MaxTerrainDelta = 10f, MinDistanceFraction = 0.3f, MaxDistanceFraction = 0.8f, MinAltitude = 1.0f, MaxAltitude = 178f, ExteriorRadius = 18f },
            new LocationPatch("Hildir_plainsfortress") { Enabled = true, Biome = Heightmap.Biome.Plains, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 3, Prioritized = true, MinDistanceFromSimilar = 3000.0f, RandomRotation = true, MaxTerrainDelta = 4f, MinAltitude = 8f, MaxAltitude = 58f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("FaderLocation") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 20, Prioritized = true, Unique = true, Group = "bossarena", MinDistanceFromSimilar = 512f, SlopeRotation = true, MaxTerrainDelta = 80f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 5f, MinAltitude = 1f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("PlaceofMystery1") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 5, Prioritized = true, Unique = true, Group = "PlaceofMystery", MinDistanceFromSimilar = 1024f, RandomRotation = true, MaxTerrainDelta = 10f, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 128f, MaxVegetation = 0.1f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("PlaceofMystery2") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 5, Prioritized = true, Unique = true, Group = "PlaceofMystery", MinDistanceFromSimilar = 1024f, RandomRotation = true, MaxTerrainDelta = 10f, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 128f, MaxVegetation = 0.1f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("PlaceofMystery3") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 5, Prioritized = true, Unique = true, Group = "PlaceofMystery", MinDistanceFromSimilar = 1024f, RandomRotation = true, MaxTerrainDelta = 10f, ForestTresholdMax = 0f, MinAltitude = 0f, MaxAltitude = 128f, MaxVegetation = 0.1f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("CharredFortress") { Enabled = true, Biome = Heightmap.Biome.AshLands, Quantity = 90, Prioritized = true, Group = "FaderBoss", GroupMax = "zigg", MinDistanceFromSimilar = 217.6f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = 20f, MaxAltitude = 74f, MinVegetation = 0f, MaxVegetation = 0.38f, ExteriorRadius = 32f, ClearArea = true },
            new LocationPatch("FortressRuins") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 99, Prioritized = true, MinDistanceFromSimilar = 160f, GroupMax = "zigg", MaxDistanceFromSimilar = 512f, RandomRotation = true, MaxTerrainDelta = 60f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 31f, ClearArea = true },
            new LocationPatch("CharredRuins1") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 105, Prioritized = true, CenterFirst = true, Group = "zigg", MinDistanceFromSimilar = 136f, RandomRotation = true, MaxTerrainDelta = 40f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 31f, ClearArea = true },
            new LocationPatch("Runestone_Ashlands") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 103, Prioritized = true, CenterFirst = true, Group = "Runestones", MinDistanceFromSimilar = 108.8f, RandomRotation = true, SlopeRotation = true, MaxTerrainDelta = 40f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = 0f, MaxAltitude = 520f, MaxVegetation = 0.1f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("LeviathanLava") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 200, Prioritized = true, RandomRotation = true, MinAltitude = 0f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, SurroundCheckVegetation = false, MaxTerrainDelta = 40f, ExteriorRadius = 10f },
            new LocationPatch("SulfurArch") { Prioritized = true, MinVegetation = 0f, Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 139, MinDistanceFromSimilar = 16f, RandomRotation = true, MaxTerrainDelta = 30f, MinAltitude = 0f, MaxAltitude = 1000f, MaxVegetation = 1f, ExteriorRadius = 20f },
            new LocationPatch("CharredStone_Spawner") { Enabled = true, Biome = Heightmap.Biome.AshLands, Quantity = 366, Prioritized = true, MinDistanceFromSimilar = 56f, RandomRotation = true, ForestTresholdMin = 1f, ForestTresholdMax = 5.0f, MinAltitude = 0f, MaxAltitude = 178.0f, MinVegetation = 0.15f, MaxVegetation = 0.65f, ExteriorRadius = 15.0f, ClearArea = true },
            new LocationPatch("VoltureNest") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 366, Prioritized = true, CenterFirst = true, MinDistanceFromSimilar = 54.4f, RandomRotation = true, MaxTerrainDelta = 32f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = 0f, MaxAltitude = 1000f, MinVegetation = 0.05f, MaxVegetation = 1f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("CharredTowerRuins1") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 48, Prioritized = true, CenterFirst = true, Group = "AshlandsTowerRuins", MinDistanceFromSimilar = 128f, RandomRotation = true, MaxTerrainDelta = 60f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 520f, MinVegetation = 0f, MaxVegetation = 0.38f, ExteriorRadius = 22f, ClearArea = true },
            new LocationPatch("CharredTowerRuins1_dvergr") { Enabled = true, Biome = Heightmap.Biome.AshLands|Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 49, Prioritized = true, CenterFirst = true, Group = "AshlandsTowerRuins", MinDistanceFromSimilar = 128f, RandomRotation = true, MaxTerrainDelta = 32f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinDistanceFraction = 0.02f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 22f, ClearArea = true },
            new LocationPatch("CharredTowerRuins2") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 63, Prioritized = true, MinDistanceFromSimilar = 128.0f, Group = "AshlandsTowerRuins", CenterFirst = true, RandomRotation = true, MaxTerrainDelta = 40f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 14f, ClearArea = true },
            new LocationPatch("CharredTowerRuins3") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 63, Prioritized = true, Group = "AshlandsTowerRuins", CenterFirst = true, MinDistanceFromSimilar = 128.0f, RandomRotation = true, MaxTerrainDelta = 40f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 14f },
            new LocationPatch("AshlandRuins") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 139, Prioritized = true, Group = "AshlandsMinorRuins", CenterFirst = true, MinDistanceFromSimilar = 120f, RandomRotation = true, MaxTerrainDelta = 80f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 520f, MinVegetation = 0f, MaxVegetation = 0.38f, ExteriorRadius = 30f, ClearArea = true },
            new LocationPatch("MorgenHole1") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 40, Prioritized = true, CenterFirst = false, Group = "Ashlands_MorgenHole1", MinDistanceFromSimilar = 128f, RandomRotation = true, MaxTerrainDelta = 80f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 5f, MinAltitude = 0f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("MorgenHole2") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 63, Prioritized = true, CenterFirst = true, Group = "Ashlands_MorgenHole2", MinDistanceFromSimilar = 170f, RandomRotation = true, MaxTerrainDelta = 80f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = 0f, MaxAltitude = 520f, MinVegetation = 0f, MaxVegetation = 0.48f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("MorgenHole3") { Enabled = true, Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Everything, Quantity = 40, Prioritized = true, CenterFirst = false, Group = "Ashlands_MorgenHole3", MinDistanceFromSimilar = 96f, RandomRotation = true, MaxTerrainDelta = 80f, InForest = false, ForestTresholdMin = 0f, ForestTresholdMax = 5f, MinAltitude = 0f, MaxAltitude = 1000f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("CharredRuins2") { Enabled = true, Biome = Heightmap.Biome.AshLands|Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 194, Group = "AncientCharredRuins", MinDistanceFromSimilar = 217.6f, RandomRotation = true, MaxTerrainDelta = 40f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinDistanceFraction = 0.7f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 220f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 15f, ClearArea = true },
            new LocationPatch("CharredRuins3") { Enabled = true, Biome = Heightmap.Biome.AshLands|Heightmap.Biome.DeepNorth|Heightmap.Biome.Mistlands, Quantity = 194, Group = "AncientCharredRuins", MinDistanceFromSimilar = 272f, RandomRotation = true, MaxTerrainDelta = 40f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinDistanceFraction = 0.7f, MaxDistanceFraction = 1.05f, MinAltitude = 0f, MaxAltitude = 178f, MinVegetation = 0f, MaxVegetation = 1f, ExteriorRadius = 12f, ClearArea = true },
            new LocationPatch("CharredRuins4") { Enabled = true, Group = "AshlandsMinorRuins", Biome = Heightmap.Biome.AshLands, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 139, MinDistanceFromSimilar = 136f, RandomRotation = true, MaxTerrainDelta = 30f, ForestTresholdMin = 1f, ForestTresholdMax = 5f, MinAltitude = -2f, MaxAltitude = 74f, MinVegetation = 0f, MaxVegetation = 0.38f, ExteriorRadius = 10f, ClearArea = true },
            new LocationPatch("BogWitch_Camp") { Enabled = true, Biome = Heightmap.Biome.Swamp, BiomeArea = Heightmap.BiomeArea.Median, Quantity = 5, Prioritized = true, Unique = true, MinDistanceFromSimilar = 100.0f, IconPlaced = true, RandomRotation = true, MaxTerrainDelta = 2f, MinDistanceMeters = 1500f, MaxDistanceMeters = 5000f, MinAltitude = 0f, MaxAltitude = 31f, ExteriorRadius = 24f, ClearArea = true },
            new LocationPatch("DevSoundTest") { MinAltitude = 0f, Enabled = false, Biome = Heightmap.Biome.None, Quantity = 0, RandomRotation = true, MaxTerrainDelta = 2f, ExteriorRadius = 43.65f, ClearArea = false },
            new LocationPatch("DevHouseStart") { MinAltitude = 0f, Enabled = false, Quantity = 0 },
            new LocationPatch("DevWallAsh") { MinAltitude = 0f, Enabled = false, Quantity = 0 }
        };
    }
}
