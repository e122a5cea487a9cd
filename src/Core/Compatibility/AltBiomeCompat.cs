/*
 * Reads alternate-biome definitions from a zone system and the parent names on vegetation and
 * location records, checks those names against the loaded definitions, and writes the results to
 * the log and, optionally, to a plain-text report. The parent accessors trim names and treat blank
 * names as empty, so every other method compares trimmed, case-sensitive names.
 * LogAvailableAltBiomes and ValidateConfiguredParents are the entry points. Each first calls
 * EnsureZoneInstance, which resets the once-only flags whenever a different zone system instance
 * is passed, so each runs at most once per instance. WriteFullReport calls the section writers in
 * a fixed order, and they share the reflection dumper WriteObjectFields. SetParent writes only to
 * the record it is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// AltBiome compatibility layer and read-only native AltBiome diagnostics.
    /// It never creates, removes, reorders, or modifies AltBiome data.
    /// </summary>
    internal static class AltBiomeCompat
    {
        /// <summary>
        /// Compares by object identity, so the dumper's visited set finds the same instance again
        /// even when its type overrides Equals or GetHashCode; two distinct objects that compare
        /// equal are both dumped.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            /// <summary>
            /// The comparer holds no state, so one shared instance serves every visited set.
            /// </summary>
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                // RuntimeHelpers.GetHashCode ignores any GetHashCode override, which keeps hashing
                // consistent with the ReferenceEquals test above; null hashes to 0.
                return obj != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj) : 0;
            }
        }

        /// <summary>
        /// Joined onto the diagnostics directory by DiagnosticReportPaths.GetPath; each successful
        /// report replaces the previous file.
        /// </summary>
        private const string FullReportName = "NORLAZO_AltBiome_FullReport.txt";
        /// <summary>
        /// Depth starts at 0 for the object passed to WriteObjectFields. Plain nested objects are
        /// entered only while depth is below 4. Collections and their items recurse without that
        /// test, so they can reach depth 5, where the max-depth marker is printed instead of
        /// fields.
        /// </summary>
        private const int MaxDumpDepth = 4;
        /// <summary>
        /// Caps the items written per collection; item 501 and later are replaced by one truncation
        /// marker.
        /// </summary>
        private const int MaxCollectionItems = 500;

        /// <summary>
        /// Set once the summary has been logged for the current zone system. Because it is set
        /// before the report is attempted, a failed report write is not retried for the same
        /// instance.
        /// </summary>
        private static bool _logged;
        private static bool _validationLogged;
        /// <summary>
        /// Set only after WriteFullReport returns without throwing.
        /// </summary>
        private static bool _fullReportWritten;
        /// <summary>
        /// Held only to detect, by reference, when a different zone system instance is passed in.
        /// </summary>
        private static ZoneSystem _currentZoneSystem;

        /// <summary>
        /// Never returns null: null, empty and whitespace-only input all give the empty string, and
        /// anything else is trimmed, so "  A " becomes "A".
        /// </summary>
        public static string NormalizeParent(string parent)
        {
            return string.IsNullOrWhiteSpace(parent) ? string.Empty : parent.Trim();
        }

        /// <summary>
        /// Returns the empty string for a null record, so callers can test Length instead of
        /// checking for null.
        /// </summary>
        public static string GetParent(ZoneSystem.ZoneVegetation vegetation)
        {
            return vegetation == null ? string.Empty : NormalizeParent(vegetation.AltBiomeParent);
        }

        public static string GetParent(ZoneSystem.ZoneLocation location)
        {
            return location == null ? string.Empty : NormalizeParent(location.AltBiomeParent);
        }

        public static void SetParent(ZoneSystem.ZoneVegetation vegetation, string parent)
        {
            if (vegetation == null) return;
            string normalized = NormalizeParent(parent);
            // Blank input is stored as null rather than as an empty string, and nonblank input is
            // stored trimmed, so later reads through GetParent see the same value.
            vegetation.AltBiomeParent = normalized.Length == 0 ? null : normalized;
        }

        public static void SetParent(ZoneSystem.ZoneLocation location, string parent)
        {
            if (location == null) return;
            string normalized = NormalizeParent(parent);
            location.AltBiomeParent = normalized.Length == 0 ? null : normalized;
        }

        /// <summary>
        /// Builds an ordered list of distinct parents with singleParent first, dropping blanks and
        /// comparing after trimming with ordinal, case-sensitive rules. For example, "A" with { "
        /// A", "B", "", "b" } gives [A, B, b].
        /// </summary>
        public static List<string> BuildParentList(string singleParent, IEnumerable<string> additionalParents)
        {
            List<string> result = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            AddParent(result, seen, singleParent);
            if (additionalParents != null)
            {
                foreach (string parent in additionalParents) AddParent(result, seen, parent);
            }
            return result;
        }

        private static void AddParent(List<string> result, HashSet<string> seen, string parent)
        {
            string normalized = NormalizeParent(parent);
            if (normalized.Length == 0) return;
            // HashSet.Add returns false for a name seen before, so each name keeps the position of
            // its first occurrence.
            if (seen.Add(normalized)) result.Add(normalized);
        }

        /// <summary>
        /// Logs a one-line count of the loaded definitions and, when full diagnostics are on,
        /// writes the full report. The configured vegetation and location records are used only for
        /// the report.
        /// </summary>
        public static void LogAvailableAltBiomes(ZoneSystem zoneSystem,
            IEnumerable<ZoneSystem.ZoneVegetation> configuredVegetations,
            IEnumerable<ZoneSystem.ZoneLocation> configuredLocations)
        {
            // The setting is checked before EnsureZoneInstance, so while diagnostics are off the
            // stored instance and flags stay unchanged.
            if (zoneSystem == null || !UnboundConfig.FullDiagnosticsEnabled) return;
            EnsureZoneInstance(zoneSystem);
            if (_logged) return;

            try
            {
                List<AltBiomeList> lists = zoneSystem.m_altBiomeLists;
                Dictionary<string, AltBiome> byName = CollectAltBiomes(lists);
                List<string> names = new List<string>(byName.Keys);
                names.Sort(StringComparer.Ordinal);

                // If CollectAltBiomes throws, this line is never reached and the next call tries
                // again. From here on, later failures do not cause a retry for this instance.
                _logged = true;
                if (lists == null || lists.Count == 0)
                {
                    ModLog.DiagnosticInfo("AltBiome", "No AltBiomeList entries are loaded.");
                }
                else if (byName.Count == 0)
                {
                    ModLog.DiagnosticInfo("AltBiome", lists.Count + " AltBiome list(s) are loaded, but no named definitions were found.");
                }
                else
                {
                    ModLog.DiagnosticInfo("AltBiome", "Discovered " + byName.Count + " definition(s) across " + lists.Count +
                        " list(s). Per-entry console spam is disabled; use the full diagnostic report for field-level data.");
                }

                // This reads the same setting as the guard at the top of the method, and the flag
                // keeps a successful report from being written twice for one instance.
                if (ShouldWriteFullReport() && !_fullReportWritten)
                {
                    // The inner try keeps a report failure separate from the summary, which has
                    // already been logged. It gets its own once-only warning, which includes the
                    // full exception text.
                    try
                    {
                        string path = WriteFullReport(zoneSystem, lists, byName, names, configuredVegetations, configuredLocations);
                        _fullReportWritten = true;
                        ModLog.DiagnosticInfo("AltBiome", "Full report written: " + path);
                    }
                    catch (Exception ex)
                    {
                        ModLog.WarningOnce("altbiome-full-report-write-failed", "[NORLAZO AltBiomeDiagnostics] Failed to write the full report; runtime AltBiome state was not modified: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception's type and message are logged here, unlike the report-write
                // warning, which includes the full exception.
                ModLog.WarningOnce("altbiome-diagnostics-failed", "RalneZo: AltBiome diagnostics failed; world data was not modified: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static bool ShouldWriteFullReport()
        {
            // The detailed AltBiome report is an opt-in diagnostic artifact.
            // Do not create or overwrite NORLAZO_AltBiome_FullReport.txt during normal startup.
            return UnboundConfig.FullDiagnosticsEnabled;
        }

        /// <summary>
        /// Indexes definitions by exact name. Null lists, null entries and entries with a null or
        /// empty name are skipped. When a name appears more than once, the last one in list order
        /// wins: if "X" is in list 0 and list 2, the map holds the one from list 2.
        /// </summary>
        private static Dictionary<string, AltBiome> CollectAltBiomes(List<AltBiomeList> lists)
        {
            Dictionary<string, AltBiome> byName = new Dictionary<string, AltBiome>(StringComparer.Ordinal);
            if (lists == null) return byName;
            for (int i = 0; i < lists.Count; i++)
            {
                AltBiomeList list = lists[i];
                if (list == null || list.m_alts == null) continue;
                for (int j = 0; j < list.m_alts.Count; j++)
                {
                    AltBiome alt = list.m_alts[j];
                    if (alt == null || string.IsNullOrEmpty(alt.m_name)) continue;
                    byName[alt.m_name] = alt;
                }
            }
            return byName;
        }

        /// <summary>
        /// Writes sections in this order: summary, flow text, unique values, parent usage,
        /// base-vegetation propagation, raw lists, full definitions, configured records, live
        /// records with parents, and validation. The configured enumerables are turned into lists
        /// once, so they can be counted and walked several times.
        /// </summary>
        private static string WriteFullReport(ZoneSystem zoneSystem,
            List<AltBiomeList> lists,
            Dictionary<string, AltBiome> byName,
            List<string> names,
            IEnumerable<ZoneSystem.ZoneVegetation> configuredVegetations,
            IEnumerable<ZoneSystem.ZoneLocation> configuredLocations)
        {
            DiagnosticReportPaths.EnsureDirectory();
            string path = DiagnosticReportPaths.GetPath(FullReportName);
            List<ZoneSystem.ZoneVegetation> authoredVegetation = ToList(configuredVegetations);
            List<ZoneSystem.ZoneLocation> authoredLocations = ToList(configuredLocations);
            // Shared by the raw list dumps and then cleared for each definition, so it stops
            // cycles inside one dump.
            HashSet<object> visited = new HashSet<object>(ReferenceComparer.Instance);

            // Opens the file without appending and writes UTF-8 without a byte-order mark. If a
            // section throws, the writer is disposed, leaving a partial file, and the exception
            // reaches the caller's catch.
            using (StreamWriter w = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                w.WriteLine("NORLAZO ALTBIOME FULL DIAGNOSTIC REPORT");
                w.WriteLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
                w.WriteLine("ReadOnly=true");
                w.WriteLine("Purpose=Inspect native Valheim AltBiome definitions and the final NORLAZO-authored AltBiomeParent assignments without mutating world state.");
                w.WriteLine();

                // Null lists on the zone system are reported as a count of 0 instead of being
                // skipped.
                int listCount = lists != null ? lists.Count : 0;
                int liveVegetation = zoneSystem != null && zoneSystem.m_vegetation != null ? zoneSystem.m_vegetation.Count : 0;
                int liveLocations = zoneSystem != null && zoneSystem.m_locations != null ? zoneSystem.m_locations.Count : 0;
                w.WriteLine("[SUMMARY]");
                w.WriteLine("AltBiomeLists=" + listCount);
                w.WriteLine("NamedAltBiomes=" + byName.Count);
                w.WriteLine("LiveZoneVegetation=" + liveVegetation);
                w.WriteLine("LiveZoneLocations=" + liveLocations);
                w.WriteLine("NORLAZOAuthoredVegetationRecords=" + authoredVegetation.Count);
                w.WriteLine("NORLAZOAuthoredLocationRecords=" + authoredLocations.Count);
                w.WriteLine();

                // The flow section is fixed text; none of it is computed from live state.
                w.WriteLine("[NORLAZO ALTBIOME INTEGRATION FLOW]");
                w.WriteLine("1. Vanilla ZoneSystem.SetupLocations is allowed to assemble the native Valheim 1.0+ AltBiome/Deep North lists first.");
                w.WriteLine("2. NORLAZO SetupLocations Postfix removes only the legacy Meteorite location, safely adds NORLAZO location/vegetation records, then applies LocationBuilder/VegetationBuilder edits.");
                w.WriteLine("3. AltBiomeParent values are treated as exact native parent names. Empty parent means normal base-biome content; unknown names are never guessed or rewritten.");
                w.WriteLine("4. Before actual timesliced location generation NORLAZO reapplies the final YAML/native location and vegetation state up to three guarded passes so other world mods cannot silently restore an older list.");
                w.WriteLine("5. This report is captured from the live post-SetupLocations state and also includes NORLAZO authored records for comparison.");
                w.WriteLine();

                WriteUniqueValueSummary(w, names, byName);
                WriteParentUsageSummary(w, "NORLAZO authored", authoredVegetation, authoredLocations);
                // Live usage is shown after the configured usage, so the two can be compared line
                // by line.
                if (zoneSystem != null) WriteParentUsageSummary(w, "Live ZoneSystem", zoneSystem.m_vegetation, zoneSystem.m_locations);
                WriteNorlazoBaseVegetationPropagation(w, names, byName, authoredVegetation);

                w.WriteLine("[ALTBIOME LISTS - RAW FIELD STATE]");
                if (lists == null || lists.Count == 0)
                {
                    w.WriteLine("<none>");
                }
                else
                {
                    for (int i = 0; i < lists.Count; i++)
                    {
                        w.WriteLine();
                        w.WriteLine("--- AltBiomeList[" + i + "] ---");
                        // m_alts is skipped in the raw dump because the entries are listed by name
                        // just below and dumped in full in the definitions section.
                        WriteObjectFields(w, lists[i], "  ", 0, visited, new HashSet<string>(StringComparer.Ordinal) { "m_alts" });
                        AltBiomeList list = lists[i];
                        w.WriteLine("  m_alts.Count=" + (list != null && list.m_alts != null ? list.m_alts.Count : 0));
                        if (list != null && list.m_alts != null)
                        {
                            for (int j = 0; j < list.m_alts.Count; j++)
                            {
                                AltBiome alt = list.m_alts[j];
                                // Every entry in each list is listed, including null and unnamed
                                // entries that CollectAltBiomes left out; a null name prints as
                                // "<unnamed>".
                                w.WriteLine("    [" + j + "]=" + (alt == null ? "<null>" : alt.m_name ?? "<unnamed>"));
                            }
                        }
                    }
                }

                w.WriteLine();
                w.WriteLine("[ALTBIOME DEFINITIONS - ALL INSTANCE FIELDS]");
                for (int n = 0; n < names.Count; n++)
                {
                    // names holds the keys of byName, so this lookup cannot miss, and
                    // CollectAltBiomes never stores null values.
                    AltBiome alt = byName[names[n]];
                    w.WriteLine();
                    w.WriteLine("=== " + names[n] + " ===");
                    w.WriteLine("SemanticSummary: biome=" + alt.m_biome +
                        ", enabled=" + alt.m_enabled +
                        ", forceEnvironment='" + (alt.m_forceEnvironment ?? string.Empty) + "'" +
                        ", forceMusic='" + (alt.m_forceMusic ?? string.Empty) + "'" +
                        ", addVegetation=" + Count(alt.m_addVegetation) +
                        ", blockVegetation=" + Count(alt.m_blockVegetationNames) +
                        ", addLocations=" + Count(alt.m_addLocations) +
                        ", blockLocations=" + Count(alt.m_blockLocationNames) +
                        ", spawns=" + Count(alt.m_spawn));
                    // Clearing makes each definition's dump stand alone: an object shared by two
                    // definitions is written in full under both instead of as already-visited.
                    visited.Clear();
                    WriteObjectFields(w, alt, "  ", 0, visited, null);
                }

                w.WriteLine();
                WriteConfiguredVegetationSection(w, "NORLAZO AUTHORED VEGETATION RECORDS", authoredVegetation);
                WriteConfiguredLocationSection(w, "NORLAZO AUTHORED LOCATION RECORDS", authoredLocations);

                if (zoneSystem != null)
                {
                    WriteLiveAltVegetationSection(w, zoneSystem.m_vegetation);
                    WriteLiveAltLocationSection(w, zoneSystem.m_locations);
                }

                w.WriteLine();
                w.WriteLine("[VALIDATION NOTES]");
                WriteConfiguredParentValidation(w, zoneSystem, authoredVegetation, authoredLocations);
                w.WriteLine();
                w.WriteLine("EndOfReport=true");
            }
            return path;
        }

        /// <summary>
        /// For each definition in name order, looks at configured vegetation with no parent whose
        /// biome flags overlap the definition's biome. Each match counts as a candidate and is then
        /// sorted as either blocked by name or expected to be inherited, so Candidates always
        /// equals Blocked plus ExpectedInherited.
        /// </summary>
        private static void WriteNorlazoBaseVegetationPropagation(StreamWriter writer, List<string> names, Dictionary<string, AltBiome> byName, List<ZoneSystem.ZoneVegetation> authoredVegetation)
        {
            writer.WriteLine("[NORLAZO BASE VEGETATION -> ALTBIOME PROPAGATION]");
            writer.WriteLine("ReadOnly=true");
            writer.WriteLine("Meaning=NORLAZO vegetation with empty AltBiomeParent remains base-biome vegetation. For each native AltBiome below, Candidate means the vegetation biome mask overlaps the AltBiome base biome; Blocked means the native AltBiome explicitly blocks that prefab name; ExpectedInherited is Candidate minus Blocked.");
            for (int i = 0; i < names.Count; i++)
            {
                AltBiome alt;
                if (!byName.TryGetValue(names[i], out alt) || alt == null) continue;
                List<string> candidates = new List<string>();
                List<string> blocked = new List<string>();
                List<string> expected = new List<string>();
                for (int v = 0; v < authoredVegetation.Count; v++)
                {
                    ZoneSystem.ZoneVegetation vegetation = authoredVegetation[v];
                    if (vegetation == null || GetParent(vegetation).Length != 0) continue;
                    // The overlap is a bitwise AND of both biome values as 64-bit integers. For
                    // example, 5 (binary 101) and 4 (binary 100) give 4, a match, while 5 and 2
                    // give 0 and the record is skipped.
                    if ((Convert.ToInt64(vegetation.m_biome) & Convert.ToInt64(alt.m_biome)) == 0) continue;
                    string prefab = GetVegetationPrefabName(vegetation);
                    // "<null>" is the marker GetVegetationPrefabName returns for a missing record
                    // or prefab, so records without a usable prefab name are never counted.
                    if (string.IsNullOrEmpty(prefab) || prefab == "<null>") continue;
                    candidates.Add(prefab);
                    // The name check is exact and ordinal. Records that share a prefab name each
                    // add their own entry, so one name can appear more than once in a list.
                    if (ContainsExact(alt.m_blockVegetationNames, prefab)) blocked.Add(prefab); else expected.Add(prefab);
                }
                candidates.Sort(StringComparer.Ordinal);
                blocked.Sort(StringComparer.Ordinal);
                expected.Sort(StringComparer.Ordinal);
                writer.WriteLine();
                writer.WriteLine("AltBiome=" + alt.m_name + " | BaseBiome=" + alt.m_biome);
                writer.WriteLine("Candidates=" + candidates.Count + " | Blocked=" + blocked.Count + " | ExpectedInherited=" + expected.Count);
                writer.WriteLine("ExpectedInheritedNames=" + (expected.Count == 0 ? "<none>" : string.Join(", ", expected.ToArray())));
                writer.WriteLine("BlockedNames=" + (blocked.Count == 0 ? "<none>" : string.Join(", ", blocked.ToArray())));
            }
            writer.WriteLine();
        }

        /// <summary>
        /// A linear ordinal scan. It returns false for a null collection or an empty search value,
        /// and null entries never match.
        /// </summary>
        private static bool ContainsExact(ICollection<string> values, string wanted)
        {
            if (values == null || string.IsNullOrEmpty(wanted)) return false;
            foreach (string value in values)
            {
                if (string.Equals(value, wanted, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        private static void WriteUniqueValueSummary(StreamWriter writer, List<string> names, Dictionary<string, AltBiome> byName)
        {
            HashSet<string> biomes = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> environments = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> music = new HashSet<string>(StringComparer.Ordinal);
            int enabled = 0;
            int disabled = 0;
            for (int i = 0; i < names.Count; i++)
            {
                AltBiome alt = byName[names[i]];
                if (alt == null) continue;
                biomes.Add(alt.m_biome.ToString());
                if (!string.IsNullOrEmpty(alt.m_forceEnvironment)) environments.Add(alt.m_forceEnvironment);
                if (!string.IsNullOrEmpty(alt.m_forceMusic)) music.Add(alt.m_forceMusic);
                if (alt.m_enabled) enabled++; else disabled++;
            }

            writer.WriteLine("[UNIQUE VALUES]");
            writer.WriteLine("Enabled=" + enabled + ", Disabled=" + disabled);
            writer.WriteLine("BiomeMasks=" + JoinSorted(biomes));
            writer.WriteLine("ForcedEnvironments=" + JoinSorted(environments));
            writer.WriteLine("ForcedMusic=" + JoinSorted(music));
            // names is already sorted, so this line needs no sort; with no definitions it prints
            // an empty value.
            writer.WriteLine("Names=" + string.Join(", ", names.ToArray()));
            writer.WriteLine();
        }

        /// <summary>
        /// Counts records whose parent is blank as base-biome records and tallies the rest per
        /// trimmed parent name. A null record also counts as base because GetParent returns empty
        /// for it. For example, parents "", "A", " A" and a null record give a base count of 2 and
        /// A=2.
        /// </summary>
        private static void WriteParentUsageSummary(StreamWriter writer, string label,
            IEnumerable<ZoneSystem.ZoneVegetation> vegetation,
            IEnumerable<ZoneSystem.ZoneLocation> locations)
        {
            Dictionary<string, int> vegetationCounts = new Dictionary<string, int>(StringComparer.Ordinal);
            Dictionary<string, int> locationCounts = new Dictionary<string, int>(StringComparer.Ordinal);
            int vegetationBase = 0;
            int locationBase = 0;
            if (vegetation != null)
            {
                foreach (ZoneSystem.ZoneVegetation value in vegetation)
                {
                    string parent = GetParent(value);
                    if (parent.Length == 0) vegetationBase++; else Increment(vegetationCounts, parent);
                }
            }
            if (locations != null)
            {
                foreach (ZoneSystem.ZoneLocation value in locations)
                {
                    string parent = GetParent(value);
                    if (parent.Length == 0) locationBase++; else Increment(locationCounts, parent);
                }
            }

            writer.WriteLine("[PARENT USAGE - " + label + "]");
            writer.WriteLine("BaseBiomeVegetationRecords=" + vegetationBase);
            writer.WriteLine("BaseBiomeLocationRecords=" + locationBase);
            writer.WriteLine("VegetationParents=" + FormatCounts(vegetationCounts));
            writer.WriteLine("LocationParents=" + FormatCounts(locationCounts));
            writer.WriteLine();
        }

        /// <summary>
        /// Each record gets a header with its index, prefab name and parent, then a full field dump
        /// with its own visited set, so objects shared between records are dumped under each
        /// record.
        /// </summary>
        private static void WriteConfiguredVegetationSection(StreamWriter writer, string title, List<ZoneSystem.ZoneVegetation> values)
        {
            writer.WriteLine("[" + title + "]");
            if (values.Count == 0)
            {
                writer.WriteLine("<none>");
                writer.WriteLine();
                return;
            }

            for (int i = 0; i < values.Count; i++)
            {
                ZoneSystem.ZoneVegetation value = values[i];
                writer.WriteLine();
                writer.WriteLine("--- [" + i + "] prefab=" + GetVegetationPrefabName(value) + " AltBiomeParent='" + GetParent(value) + "' ---");
                HashSet<object> visited = new HashSet<object>(ReferenceComparer.Instance);
                WriteObjectFields(writer, value, "  ", 0, visited, null);
            }
            writer.WriteLine();
        }

        private static void WriteConfiguredLocationSection(StreamWriter writer, string title, List<ZoneSystem.ZoneLocation> values)
        {
            writer.WriteLine("[" + title + "]");
            if (values.Count == 0)
            {
                writer.WriteLine("<none>");
                writer.WriteLine();
                return;
            }

            for (int i = 0; i < values.Count; i++)
            {
                ZoneSystem.ZoneLocation value = values[i];
                writer.WriteLine();
                // Locations are identified by their prefab-name string rather than by a prefab
                // object; a null name prints as empty.
                writer.WriteLine("--- [" + i + "] prefab=" + (value == null ? "<null>" : value.m_prefabName ?? string.Empty) + " AltBiomeParent='" + GetParent(value) + "' ---");
                HashSet<object> visited = new HashSet<object>(ReferenceComparer.Instance);
                WriteObjectFields(writer, value, "  ", 0, visited, null);
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Only records with a nonblank parent are written. The live index counts written records,
        /// not positions in the source, so matches at source positions 0 and 3 print as live[0] and
        /// live[1].
        /// </summary>
        private static void WriteLiveAltVegetationSection(StreamWriter writer, IEnumerable<ZoneSystem.ZoneVegetation> source)
        {
            writer.WriteLine("[LIVE ZONESYSTEM VEGETATION WITH ALTBIOME PARENT]");
            int count = 0;
            if (source != null)
            {
                foreach (ZoneSystem.ZoneVegetation value in source)
                {
                    string parent = GetParent(value);
                    if (parent.Length == 0) continue;
                    writer.WriteLine();
                    writer.WriteLine("--- live[" + count + "] prefab=" + GetVegetationPrefabName(value) + " AltBiomeParent='" + parent + "' ---");
                    HashSet<object> visited = new HashSet<object>(ReferenceComparer.Instance);
                    WriteObjectFields(writer, value, "  ", 0, visited, null);
                    count++;
                }
            }
            if (count == 0) writer.WriteLine("<none>");
            writer.WriteLine();
        }

        private static void WriteLiveAltLocationSection(StreamWriter writer, IEnumerable<ZoneSystem.ZoneLocation> source)
        {
            writer.WriteLine("[LIVE ZONESYSTEM LOCATIONS WITH ALTBIOME PARENT]");
            int count = 0;
            if (source != null)
            {
                foreach (ZoneSystem.ZoneLocation value in source)
                {
                    string parent = GetParent(value);
                    if (parent.Length == 0) continue;
                    writer.WriteLine();
                    writer.WriteLine("--- live[" + count + "] prefab=" + (value == null ? "<null>" : value.m_prefabName ?? string.Empty) + " AltBiomeParent='" + parent + "' ---");
                    HashSet<object> visited = new HashSet<object>(ReferenceComparer.Instance);
                    WriteObjectFields(writer, value, "  ", 0, visited, null);
                    count++;
                }
            }
            if (count == 0) writer.WriteLine("<none>");
            writer.WriteLine();
        }

        private static void WriteConfiguredParentValidation(StreamWriter writer, ZoneSystem zoneSystem,
            IEnumerable<ZoneSystem.ZoneVegetation> vegetations,
            IEnumerable<ZoneSystem.ZoneLocation> locations)
        {
            HashSet<string> configured = new HashSet<string>(StringComparer.Ordinal);
            CollectParents(vegetations, configured);
            CollectParents(locations, configured);
            List<string> sorted = new List<string>(configured);
            sorted.Sort(StringComparer.Ordinal);
            List<string> missing = new List<string>();
            for (int i = 0; i < sorted.Count; i++)
            {
                AltBiome alt;
                if (!TryFindAltBiome(zoneSystem, sorted[i], out alt)) missing.Add(sorted[i]);
            }
            writer.WriteLine("ConfiguredParents=" + string.Join(", ", sorted.ToArray()));
            writer.WriteLine("MissingConfiguredParents=" + (missing.Count == 0 ? "<none>" : string.Join(", ", missing.ToArray())));
        }

        /// <summary>
        /// Handles cases in this order: null, simple value, Unity object below the top level (one
        /// reference line), depth cap, repeat visit, collection, then reflected fields. A Unity
        /// object passed at depth 0 falls through to field reflection. skippedFields applies only
        /// at this level, because nested calls pass null.
        /// </summary>
        private static void WriteObjectFields(StreamWriter writer, object value, string indent, int depth,
            HashSet<object> visited, HashSet<string> skippedFields)
        {
            if (value == null)
            {
                writer.WriteLine(indent + "<null>");
                return;
            }

            Type type = value.GetType();
            if (IsSimple(type))
            {
                writer.WriteLine(indent + FormatSimple(value));
                return;
            }

            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null && depth > 0)
            {
                writer.WriteLine(indent + FormatUnityObject(unityObject));
                return;
            }

            if (depth > MaxDumpDepth)
            {
                writer.WriteLine(indent + "<max-depth type=" + type.FullName + ">");
                return;
            }

            // Value types are not tracked: each boxed copy has its own identity, so a reference
            // check could never find a repeat.
            if (!type.IsValueType)
            {
                if (!visited.Add(value))
                {
                    writer.WriteLine(indent + "<already-visited type=" + type.FullName + ">");
                    return;
                }
            }

            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null && !(value is string))
            {
                int count = 0;
                try
                {
                    // Each item gets one inline line. Items that are neither simple nor Unity
                    // objects are then dumped one level deeper; for a dictionary these are
                    // KeyValuePair structs, dumped through their key and value fields.
                    foreach (object item in enumerable)
                    {
                        if (count >= MaxCollectionItems)
                        {
                            writer.WriteLine(indent + "<collection-truncated after " + MaxCollectionItems + " items>");
                            break;
                        }
                        writer.WriteLine(indent + "[" + count + "] " + DescribeInline(item));
                        if (item != null && !IsSimple(item.GetType()) && !(item is UnityEngine.Object))
                            WriteObjectFields(writer, item, indent + "  ", depth + 1, visited, null);
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    writer.WriteLine(indent + "<collection-enumeration-error:" + ex.GetType().Name + ":" + ex.Message + ">");
                }
                if (count == 0) writer.WriteLine(indent + "<empty>");
                return;
            }

            // This call does not return private fields declared on base classes, so only the
            // runtime type's own private fields and the inherited public and protected ones
            // appear.
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Fields are sorted by ordinal name so the output order stays the same from run to
            // run.
            Array.Sort(fields, delegate(FieldInfo a, FieldInfo b) { return string.Compare(a.Name, b.Name, StringComparison.Ordinal); });
            writer.WriteLine(indent + "Type=" + type.FullName);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                if (field == null || field.IsStatic || (skippedFields != null && skippedFields.Contains(field.Name))) continue;
                object fieldValue;
                // A field that throws on read is written as READ_ERROR with the exception type,
                // and the loop moves on to the next field.
                try { fieldValue = field.GetValue(value); }
                catch (Exception ex)
                {
                    writer.WriteLine(indent + field.Name + "=<READ_ERROR:" + ex.GetType().Name + ">");
                    continue;
                }

                writer.WriteLine(indent + field.Name + "=" + DescribeInline(fieldValue));
                if (fieldValue == null) continue;
                Type fieldType = fieldValue.GetType();
                // Simple values and Unity objects are fully covered by the inline line just
                // written.
                if (IsSimple(fieldType) || fieldValue is UnityEngine.Object) continue;
                IEnumerable childEnumerable = fieldValue as IEnumerable;
                // Collections recurse whatever the depth or namespace, while other objects recurse
                // only below the depth cap and outside System namespaces.
                if (childEnumerable != null && !(fieldValue is string))
                    WriteObjectFields(writer, fieldValue, indent + "  ", depth + 1, visited, null);
                else if (depth < MaxDumpDepth && ShouldRecurseInto(fieldType))
                    WriteObjectFields(writer, fieldValue, indent + "  ", depth + 1, visited, null);
            }
        }

        /// <summary>
        /// The prefix test is ordinal on the namespace text, so any namespace starting with
        /// "System" is excluded. Types with no namespace give an empty string and are recursed
        /// into.
        /// </summary>
        private static bool ShouldRecurseInto(Type type)
        {
            if (type == null) return false;
            string ns = type.Namespace ?? string.Empty;
            // Do not recurse into arbitrary BCL objects such as Encoding, Culture, or XML internals.
            if (ns.StartsWith("System", StringComparison.Ordinal)) return false;
            return true;
        }

        /// <summary>
        /// Includes Type itself, so Type values print their name instead of being reflected into; a
        /// null type counts as simple.
        /// </summary>
        private static bool IsSimple(Type type)
        {
            if (type == null) return true;
            if (type.IsPrimitive || type.IsEnum) return true;
            return type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) ||
                type == typeof(Guid) || type == typeof(Type);
        }

        /// <summary>
        /// Produces the one-line form used for field values and collection items. A destroyed Unity
        /// object compares equal to null under Unity's overloaded operator, so it falls through to
        /// the generic branches here.
        /// </summary>
        private static string DescribeInline(object value)
        {
            if (value == null) return "<null>";
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null) return FormatUnityObject(unityObject);
            Type type = value.GetType();
            if (IsSimple(type)) return FormatSimple(value);
            ICollection collection = value as ICollection;
            // Only types that implement the non-generic ICollection, such as arrays and List<T>,
            // report a Count; other sequences print only their type name.
            if (collection != null) return type.FullName + " Count=" + collection.Count;
            return type.FullName;
        }

        private static string FormatUnityObject(UnityEngine.Object value)
        {
            if (value == null) return "<UnityNull>";
            // The instance id tells apart different objects that share a name.
            return value.GetType().FullName + " name='" + (value.name ?? string.Empty) + "' instanceId=" + value.GetInstanceID();
        }

        private static string FormatSimple(object value)
        {
            if (value == null) return "<null>";
            IFormattable formattable = value as IFormattable;
            // Formattable values use the invariant culture, so 0.5 is written as "0.5" whatever
            // the machine's locale.
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static string GetVegetationPrefabName(ZoneSystem.ZoneVegetation value)
        {
            // Returns "<null>" for a missing record or prefab; the propagation section relies on
            // that exact text to skip such records.
            return value == null || value.m_prefab == null ? "<null>" : value.m_prefab.name ?? string.Empty;
        }

        /// <summary>
        /// Takes a snapshot so each source sequence is enumerated only once; a null source gives an
        /// empty list.
        /// </summary>
        private static List<T> ToList<T>(IEnumerable<T> source)
        {
            List<T> result = new List<T>();
            if (source == null) return result;
            foreach (T value in source) result.Add(value);
            return result;
        }

        /// <summary>
        /// For a missing key TryGetValue leaves current at 0, so the first call stores 1.
        /// </summary>
        private static void Increment(Dictionary<string, int> counts, string key)
        {
            int current;
            counts.TryGetValue(key, out current);
            counts[key] = current + 1;
        }

        private static string FormatCounts(Dictionary<string, int> counts)
        {
            if (counts == null || counts.Count == 0) return "<none>";
            List<string> keys = new List<string>(counts.Keys);
            keys.Sort(StringComparer.Ordinal);
            List<string> parts = new List<string>();
            for (int i = 0; i < keys.Count; i++) parts.Add(keys[i] + "=" + counts[keys[i]]);
            return string.Join(", ", parts.ToArray());
        }

        private static string JoinSorted(HashSet<string> values)
        {
            if (values == null || values.Count == 0) return "<none>";
            List<string> list = new List<string>(values);
            list.Sort(StringComparer.Ordinal);
            return string.Join(", ", list.ToArray());
        }

        /// <summary>
        /// Compares by reference. A new zone system instance resets all three flags, so logging,
        /// validation and the report run again for it.
        /// </summary>
        private static void EnsureZoneInstance(ZoneSystem zoneSystem)
        {
            if (ReferenceEquals(_currentZoneSystem, zoneSystem)) return;
            _currentZoneSystem = zoneSystem;
            _logged = false;
            _validationLogged = false;
            _fullReportWritten = false;
        }

        /// <summary>
        /// Trims the name, then scans every list in order and returns the first entry whose name
        /// matches exactly with ordinal comparison. CollectAltBiomes, by contrast, keeps the last
        /// entry for a repeated name. Blank names and missing lists return false with a null
        /// result.
        /// </summary>
        public static bool TryFindAltBiome(ZoneSystem zoneSystem, string name, out AltBiome altBiome)
        {
            altBiome = null;
            string normalized = NormalizeParent(name);
            if (zoneSystem == null || normalized.Length == 0 || zoneSystem.m_altBiomeLists == null) return false;
            for (int i = 0; i < zoneSystem.m_altBiomeLists.Count; i++)
            {
                AltBiomeList list = zoneSystem.m_altBiomeLists[i];
                if (list == null || list.m_alts == null) continue;
                for (int j = 0; j < list.m_alts.Count; j++)
                {
                    AltBiome candidate = list.m_alts[j];
                    if (candidate != null && string.Equals(candidate.m_name, normalized, StringComparison.Ordinal))
                    {
                        altBiome = candidate;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Logs once per zone system whether every configured parent name exists among the loaded
        /// definitions. Only the log is written; no record is reassigned.
        /// </summary>
        public static void ValidateConfiguredParents(ZoneSystem zoneSystem,
            IEnumerable<ZoneSystem.ZoneVegetation> vegetations,
            IEnumerable<ZoneSystem.ZoneLocation> locations)
        {
            if (zoneSystem == null) return;
            EnsureZoneInstance(zoneSystem);
            if (_validationLogged) return;

            HashSet<string> configured = new HashSet<string>(StringComparer.Ordinal);
            CollectParents(vegetations, configured);
            CollectParents(locations, configured);
            // Returning before the flag is set means a call with no configured parents does not
            // use up the single validation for this instance.
            if (configured.Count == 0) return;

            _validationLogged = true;
            List<string> missing = new List<string>();
            // HashSet order is not defined, so the missing names are sorted afterwards to keep the
            // warning text stable.
            foreach (string parent in configured)
            {
                AltBiome alt;
                if (!TryFindAltBiome(zoneSystem, parent, out alt)) missing.Add(parent);
            }
            missing.Sort(StringComparer.Ordinal);
            if (missing.Count == 0)
            {
                ModLog.DiagnosticInfo("AltBiome", "assignment validation: all " + configured.Count + " configured parents were found.");
            }
            else
            {
                ModLog.Warning("RalneZo: AltBiome assignment validation: " + missing.Count +
                    " configured parent names were not found in the loaded game assets. No fallback or guessed assignment was applied: " +
                    string.Join(", ", missing.ToArray()));
            }
        }

        /// <summary>
        /// Adds each nonblank, trimmed parent; the set removes repeats.
        /// </summary>
        private static void CollectParents(IEnumerable<ZoneSystem.ZoneVegetation> source, HashSet<string> target)
        {
            if (source == null) return;
            foreach (ZoneSystem.ZoneVegetation value in source)
            {
                string parent = GetParent(value);
                if (parent.Length > 0) target.Add(parent);
            }
        }

        private static void CollectParents(IEnumerable<ZoneSystem.ZoneLocation> source, HashSet<string> target)
        {
            if (source == null) return;
            foreach (ZoneSystem.ZoneLocation value in source)
            {
                string parent = GetParent(value);
                if (parent.Length > 0) target.Add(parent);
            }
        }

        /// <summary>
        /// Treats a null collection as empty, which keeps the definition summary line from throwing
        /// on unset lists.
        /// </summary>
        private static int Count<T>(ICollection<T> collection)
        {
            return collection != null ? collection.Count : 0;
        }
    }
}
