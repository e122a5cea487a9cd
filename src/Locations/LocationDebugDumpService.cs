/*
 * Writes two tab-separated reports when full diagnostics are enabled. The first holds one row per
 * location entry gathered from ZoneSystem.m_locations, from every AltBiome's m_addLocations, and
 * from LocationBuilder.zoneLocations. The second pairs each AltBiome name with each location name
 * that AltBiome blocks. Dump collects and sorts the entries and then writes the catalog, whose
 * fixed columns are followed by every instance field of ZoneLocation read by reflection. It then
 * writes the block list. Any exception is caught and logged, and Dump returns false instead of
 * throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Locations
{
    internal static class LocationDebugDumpService
    {
        private const string LocationReportName = "NORLAZO_Locations_Current.tsv";
        private const string AltBiomeBlocksReportName = "NORLAZO_AltBiomeLocationBlocks.tsv";

        /// <summary>
        /// ZoneSystem.instance may still be null before a world loads, in which case Dump logs the
        /// not-ready message and returns false.
        /// </summary>
        internal static bool DumpCurrent()
        {
            return Dump(ZoneSystem.instance);
        }

        internal static bool Dump(ZoneSystem zoneSystem)
        {
            // With diagnostics off this returns false without logging anything.
            if (!UnboundConfig.FullDiagnosticsEnabled)
                return false;

            if (zoneSystem == null)
            {
                ModLog.DiagnosticInfo("LocationDump", "ZoneSystem is not ready. Load a world and run norlazo_diag with extended diagnostics enabled.");
                return false;
            }

            try
            {
                // The report directory must exist before either StreamWriter opens its file.
                DiagnosticReportPaths.EnsureDirectory();
                var entries = CollectEntries(zoneSystem);
                string csvPath = DiagnosticReportPaths.GetPath(LocationReportName);
                WriteLocationReport(csvPath, entries);

                string blocksPath = DiagnosticReportPaths.GetPath(AltBiomeBlocksReportName);
                // Runs after the catalog, so if the catalog write throws, the block list is not
                // written in that call.
                WriteAltBiomeBlocks(zoneSystem, blocksPath);

                ModLog.DiagnosticInfo("Locations", $"Location dump wrote {entries.Count} records. Catalog={csvPath}, AltBiome blocks={blocksPath}");
                return true;
            }
            catch (Exception ex)
            {
                // Keep dump failures side-effect-free/non-destructive.
                ModLog.Warning("[NORLAZO LocationDump] Failed; runtime location data was not modified: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Does not remove duplicates: a ZoneLocation held by several lists yields one entry per
        /// list. Each entry keeps its source label and index so its row can be traced back to where
        /// it was found.
        /// </summary>
        private static System.Collections.Generic.List<Entry> CollectEntries(ZoneSystem zoneSystem)
        {
            var result = new System.Collections.Generic.List<Entry>();

            if (zoneSystem.m_locations != null)
            {
                for (int i = 0; i < zoneSystem.m_locations.Count; i++)
                {
                    ZoneSystem.ZoneLocation loc = zoneSystem.m_locations[i];
                    if (loc == null) continue;
                    result.Add(new Entry
                    {
                        Source = "ZoneSystem.m_locations",
                        SourceIndex = i,
                        AltBiomeOwner = string.Empty,
                        Location = loc,
                    });
                }
            }

            if (zoneSystem.m_altBiomeLists != null)
            {
                for (int b = 0; b < zoneSystem.m_altBiomeLists.Count; b++)
                {
                    AltBiomeList list = zoneSystem.m_altBiomeLists[b];
                    if (list == null || list.m_alts == null) continue;
                    for (int a = 0; a < list.m_alts.Count; a++)
                    {
                        AltBiome alt = list.m_alts[a];
                        if (alt == null || alt.m_addLocations == null) continue;
                        // A null AltBiome name becomes empty so that sorting and output treat it
                        // the same as an unnamed owner.
                        string owner = alt.m_name ?? string.Empty;
                        // SourceIndex counts within this AltBiome's list only, so entries from
                        // different AltBiomes can share an index; the owner column tells them
                        // apart.
                        for (int i = 0; i < alt.m_addLocations.Count; i++)
                        {
                            ZoneSystem.ZoneLocation loc = alt.m_addLocations[i];
                            if (loc == null) continue;
                            result.Add(new Entry
                            {
                                Source = "AltBiome.m_addLocations",
                                SourceIndex = i,
                                AltBiomeOwner = owner,
                                Location = loc,
                            });
                        }
                    }
                }
            }

            // LocationBuilder entries are recorded with their AltBiome parent so
            // the snapshot shows where those references live.
            if (LocationBuilder.zoneLocations != null)
            {
                for (int i = 0; i < LocationBuilder.zoneLocations.Count; i++)
                {
                    ZoneSystem.ZoneLocation loc = LocationBuilder.zoneLocations[i];
                    if (loc == null) continue;
                    result.Add(new Entry
                    {
                        Source = "NORLAZO.LocationBuilder.zoneLocations",
                        SourceIndex = i,
                        AltBiomeOwner = AltBiomeCompat.GetParent(loc),
                        Location = loc,
                    });
                }
            }

            // Sorts by prefab name, then parent, owner, source label and index, all ordinal, so
            // the same data always gives the same row order. For example, two "X" entries with
            // equal parents, one from m_locations (owner empty) and one from AltBiome "Y", sort
            // the m_locations one first.
            result.Sort((a, b) =>
            {
                int compare = string.Compare(GetPrefabName(a.Location), GetPrefabName(b.Location), StringComparison.Ordinal);
                if (compare != 0) return compare;
                compare = string.Compare(AltBiomeCompat.GetParent(a.Location), AltBiomeCompat.GetParent(b.Location), StringComparison.Ordinal);
                if (compare != 0) return compare;
                compare = string.Compare(a.AltBiomeOwner, b.AltBiomeOwner, StringComparison.Ordinal);
                if (compare != 0) return compare;
                compare = string.Compare(a.Source, b.Source, StringComparison.Ordinal);
                if (compare != 0) return compare;
                return a.SourceIndex.CompareTo(b.SourceIndex);
            });
            return result;
        }

        private static void WriteLocationReport(string path, System.Collections.Generic.List<Entry> entries)
        {
            // Includes private fields. The fields are sorted by name because reflection returns
            // them in no guaranteed order, and the header and every row must list them in the same
            // order.
            FieldInfo[] fields = typeof(ZoneSystem.ZoneLocation).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Array.Sort(fields, (a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));

            // Read once, so every row shows the same radius and uses it for both fraction columns.
            float worldRadius = LocationBuilder.GetWorldRadius();
            // Passing false overwrites any earlier report, and UTF8Encoding(false) writes no byte
            // order mark.
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                // These fixed column names must stay in the same order as the writes for each row
                // below.
                writer.Write("Source\tSourceIndex\tAltBiomeOwner\tPrefabName\tAltBiomeParent\tWorldRadius\tMinDistanceFraction\tMaxDistanceFraction");
                for (int i = 0; i < fields.Length; i++)
                    writer.Write("\t" + Escape(fields[i].Name));
                writer.WriteLine();

                for (int e = 0; e < entries.Count; e++)
                {
                    Entry entry = entries[e];
                    ZoneSystem.ZoneLocation loc = entry.Location;
                    writer.Write(Escape(entry.Source));
                    writer.Write("\t" + entry.SourceIndex.ToString(CultureInfo.InvariantCulture));
                    writer.Write("\t" + Escape(entry.AltBiomeOwner));
                    writer.Write("\t" + Escape(GetPrefabName(loc)));
                    writer.Write("\t" + Escape(AltBiomeCompat.GetParent(loc)));
                    // Written with up to three decimals in the invariant culture, so the decimal
                    // point is always '.'; for example, 10000 becomes "10000".
                    writer.Write("\t" + worldRadius.ToString("0.###", CultureInfo.InvariantCulture));
                    // Distances are written as fractions of the world radius; for example, a
                    // minimum distance of 2500 with radius 10000 gives "0.25".
                    writer.Write("\t" + FormatFraction(loc != null ? loc.m_minDistance : 0f, worldRadius));
                    writer.Write("\t" + FormatFraction(loc != null ? loc.m_maxDistance : 0f, worldRadius));
                    for (int i = 0; i < fields.Length; i++)
                    {
                        writer.Write('\t');
                        writer.Write(Escape(ReadField(fields[i], loc)));
                    }
                    writer.WriteLine();
                }
            }
        }

        private static void WriteAltBiomeBlocks(ZoneSystem zoneSystem, string path)
        {
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                // The header is written before the null check, so the file always has a header
                // even when there are no AltBiome lists.
                writer.WriteLine("AltBiome\tBlockedLocationName");
                if (zoneSystem.m_altBiomeLists == null) return;
                for (int b = 0; b < zoneSystem.m_altBiomeLists.Count; b++)
                {
                    AltBiomeList list = zoneSystem.m_altBiomeLists[b];
                    if (list == null || list.m_alts == null) continue;
                    for (int a = 0; a < list.m_alts.Count; a++)
                    {
                        AltBiome alt = list.m_alts[a];
                        if (alt == null || alt.m_blockLocationNames == null) continue;
                        for (int i = 0; i < alt.m_blockLocationNames.Count; i++)
                        {
                            // Escape turns a null AltBiome name into an empty cell.
                            writer.Write(Escape(alt.m_name));
                            writer.Write('\t');
                            writer.WriteLine(Escape(alt.m_blockLocationNames[i]));
                        }
                    }
                }
            }
        }

        private static string GetPrefabName(ZoneSystem.ZoneLocation location)
        {
            // A null location and a null prefab name both give an empty string, so sorting and
            // output never see null here.
            return location == null ? string.Empty : location.m_prefabName ?? string.Empty;
        }

        private static string FormatFraction(float value, float worldRadius)
        {
            // A radius of zero or less gives an empty cell instead of dividing by it.
            if (worldRadius <= 0f) return string.Empty;
            return (value / worldRadius).ToString("0.######", CultureInfo.InvariantCulture);
        }

        private static string ReadField(FieldInfo field, ZoneSystem.ZoneLocation location)
        {
            if (field == null || location == null) return string.Empty;
            // A failed read becomes a marker in the cell instead of throwing, so one bad field
            // does not stop the whole report.
            try { return FormatValue(field.GetValue(location)); }
            catch (Exception e) { return "<READ_ERROR:" + e.GetType().Name + ">"; }
        }

        /// <summary>
        /// The checks run in order: strings as they are, then enums by name, then numbers in the
        /// invariant culture, then Unity objects, then collections as a count, and anything else
        /// through ToString.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null) return string.Empty;
            string text = value as string;
            if (text != null) return text;

            Type type = value.GetType();
            if (type.IsEnum) return value.ToString();
            var formattable = value as IFormattable;
            // decimal is not a primitive type, so it needs its own check to get invariant
            // formatting.
            if (type.IsPrimitive || value is decimal)
                return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

            UnityEngine.Object unityObject = value as UnityEngine.Object;
            // The cast to object tests for a real null, while Unity's overloaded == also treats
            // destroyed objects as null; that case gives "<destroyed>" instead of reading the name
            // of a dead object.
            if ((object)unityObject != null) return unityObject == null ? "<destroyed>" : unityObject.name + "<" + type.Name + ">";

            var collection = value as System.Collections.ICollection;
            // Collections are summarized instead of listed; for example, a List<string> with three
            // items gives "<List`1:Count=3>".
            if (collection != null) return "<" + type.Name + ":Count=" + collection.Count.ToString(CultureInfo.InvariantCulture) + ">";

            return value.ToString();
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // Tabs and line breaks would split cells or rows in the TSV, so they are replaced with
            // visible escape sequences.
            return value.Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Holds one catalog row: the list it came from, its index in that list, the owning
        /// AltBiome name (empty for m_locations), and the location itself.
        /// </summary>
        private sealed class Entry
        {
            internal string Source;
            internal int SourceIndex;
            internal string AltBiomeOwner;
            internal ZoneSystem.ZoneLocation Location;
        }
    }
}
