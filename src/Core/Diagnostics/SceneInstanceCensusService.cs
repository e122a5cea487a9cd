/*
 * Writes two diagnostic text reports, and both do nothing unless full diagnostics are enabled.
 * SceneInstanceCensusService.Write enumerates active network-view objects once and groups them by
 * prefab name with the clone suffix removed. It counts how many lie within 64, 128 and 256 units
 * of the local player, then writes a tab-separated table sorted by count. StartupProfiler keeps
 * named stage timings in a static list between Reset and WriteReport. Callers take a stopwatch
 * from Start and pass it to Log, which stops it and records its milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class SceneInstanceCensusService
    {
        private const string ReportName = "NORLAZO_InstanceCensus.txt";
        /// <summary>
        /// Radii are stored squared so each object can be compared with sqrMagnitude and no square
        /// root is needed; 64 squared is 4096.
        /// </summary>
        private const float NearRadiusSquared = 64f * 64f;
        private const float MidRadiusSquared = 128f * 128f;
        private const float FarRadiusSquared = 256f * 256f;

        internal static bool Write(out string path)
        {
            // path is set to empty first, so the early return when diagnostics are off still
            // yields a defined value.
            path = string.Empty;
            if (!UnboundConfig.FullDiagnosticsEnabled) return false;
            try
            {
                ZNetView[] views = UnityEngine.Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None);
                Dictionary<string, Counts> counts = new Dictionary<string, Counts>(StringComparer.Ordinal);
                Player player = Player.m_localPlayer;
                bool hasPlayer = player != null;
                Vector3 playerPosition = hasPlayer ? player.transform.position : Vector3.zero;
                int all = 0;
                int within64 = 0;
                int within128 = 0;
                int within256 = 0;

                for (int i = 0; i < views.Length; i++)
                {
                    ZNetView view = views[i];
                    if (view == null || view.gameObject == null) continue;
                    GameObject go = view.gameObject;
                    if (!go.activeInHierarchy) continue;
                    // Objects parented under Launch.PrefabContainer are skipped, so that
                    // container's contents are never counted as scene instances.
                    if (Launch.PrefabContainer != null && go.transform.IsChildOf(Launch.PrefabContainer.transform)) continue;
                    string name = go.name;
                    if (string.IsNullOrEmpty(name)) name = "(unnamed)";
                    // Unity names instantiated copies with a "(Clone)" suffix. Removing it folds
                    // copies and uncloned objects under one key, so "Wood(Clone)" and "Wood" both
                    // count as "Wood".
                    if (name.EndsWith("(Clone)", StringComparison.Ordinal))
                        name = name.Substring(0, name.Length - "(Clone)".Length).TrimEnd();
                    Counts item;
                    if (!counts.TryGetValue(name, out item))
                    {
                        item = new Counts();
                        counts.Add(name, item);
                    }
                    all++;
                    item.Loaded++;
                    // With no local player only Loaded is counted. The distance columns stay 0,
                    // and the summary lines for them are left out.
                    if (!hasPlayer) continue;
                    float distanceSquared = (go.transform.position - playerPosition).sqrMagnitude;
                    // The bands are cumulative, not exclusive. An object 50 units away counts in
                    // all three, so Within256 >= Within128 >= Within64 holds for each row.
                    if (distanceSquared <= FarRadiusSquared) { item.Within256++; within256++; }
                    if (distanceSquared <= MidRadiusSquared) { item.Within128++; within128++; }
                    if (distanceSquared <= NearRadiusSquared) { item.Within64++; within64++; }
                }

                List<KeyValuePair<string, Counts>> ordered = new List<KeyValuePair<string, Counts>>(counts);
                ordered.Sort(delegate(KeyValuePair<string, Counts> a, KeyValuePair<string, Counts> b)
                {
                    // Sorts descending by Loaded and breaks ties by ordinal name, so equal counts
                    // always appear in the same order.
                    int comparison = b.Value.Loaded.CompareTo(a.Value.Loaded);
                    return comparison != 0 ? comparison : string.CompareOrdinal(a.Key, b.Key);
                });

                StringBuilder sb = new StringBuilder(8192);
                sb.AppendLine("RALNEZO - ONE-SHOT ACTIVE NETWORK INSTANCE CENSUS");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine("ActiveZNetViewGameObjects=" + all);
                sb.AppendLine("DistinctPrefabNames=" + counts.Count);
                sb.AppendLine("PlayerPositionAvailable=" + hasPlayer);
                if (hasPlayer)
                {
                    sb.AppendLine("PlayerPosition=" + playerPosition.ToString());
                    sb.AppendLine("Within64m=" + within64);
                    sb.AppendLine("Within128m=" + within128);
                    sb.AppendLine("Within256m=" + within256);
                }
                sb.AppendLine("NOTE: Counts active local ZNetView scene objects, not all ZDO records, meshes, GPU-instanced clutter or draw calls.");
                sb.AppendLine("NOTE: Command-triggered Unity enumeration may pause one frame; do not call repeatedly during gameplay.");
                sb.AppendLine();
                sb.AppendLine("Prefab\tLoaded\tWithin64m\tWithin128m\tWithin256m");
                for (int i = 0; i < ordered.Count; i++)
                {
                    KeyValuePair<string, Counts> item = ordered[i];
                    Counts values = item.Value;
                    sb.Append(item.Key).Append('\t')
                        .Append(values.Loaded).Append('\t')
                        .Append(values.Within64).Append('\t')
                        .Append(values.Within128).Append('\t')
                        .Append(values.Within256).AppendLine();
                }

                DiagnosticReportPaths.EnsureDirectory();
                path = DiagnosticReportPaths.GetPath(ReportName);
                // UTF8Encoding(false) writes no byte-order mark, unlike the startup timing report.
                System.IO.File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a file write failure, is logged once under a fixed key
                // and returns false. If the write itself threw, path already holds the target
                // path.
                ModLog.WarningOnce("norlazo-instance-census-failed",
                    "[Diagnostics] Scene instance census failed: " + ex.GetBaseException().Message);
                return false;
            }
        }

        private sealed class Counts
        {
            internal int Loaded;
            internal int Within64;
            internal int Within128;
            internal int Within256;
        }
    }

    internal static class StartupProfiler
    {
        /// <summary>
        /// One static list for the whole process; entries stay in call order until Reset clears
        /// them.
        /// </summary>
        private static readonly List<Entry> Entries = new List<Entry>();

        private static bool Enabled
        {
            get { return UnboundConfig.FullDiagnosticsEnabled; }
        }

        internal static void Reset()
        {
            Entries.Clear();
        }

        /// <summary>
        /// Timing starts whatever the diagnostics setting is. The setting is checked only when the
        /// result is recorded.
        /// </summary>
        internal static Stopwatch Start()
        {
            return Stopwatch.StartNew();
        }

        internal static void Log(string stage, Stopwatch stopwatch)
        {
            if (stopwatch == null) return;
            // Stop freezes the elapsed time, so logging the same stopwatch twice records the same
            // total twice.
            stopwatch.Stop();
            LogMilliseconds(stage, stopwatch.ElapsedMilliseconds);
        }

        internal static void LogMilliseconds(string stage, long elapsedMilliseconds)
        {
            if (!Enabled) return;
            Entries.Add(new Entry(stage, elapsedMilliseconds));
        }

        internal static void WriteReport()
        {
            // Nothing is written when diagnostics are off or no stage was recorded, so any earlier
            // report file is left as it is.
            if (!Enabled || Entries.Count == 0) return;
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                System.Text.StringBuilder sb = new System.Text.StringBuilder(2048);
                sb.AppendLine("RalneZo - Startup Timings");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine();
                sb.AppendLine("Stage\tMilliseconds");
                for (int i = 0; i < Entries.Count; i++)
                {
                    Entry entry = Entries[i];
                    sb.Append(entry.Stage);
                    sb.Append('\t');
                    sb.AppendLine(entry.Milliseconds.ToString());
                }
                // Encoding.UTF8 passed to WriteAllText writes a byte-order mark at the start of
                // the file.
                System.IO.File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_StartupTimings.txt"), sb.ToString(), System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("startup-profiler-report-write", "[NORLAZO Diagnostics] Failed to write NORLAZO_StartupTimings.txt: " + ex.Message);
            }
        }

        private sealed class Entry
        {
            internal readonly string Stage;
            internal readonly long Milliseconds;

            internal Entry(string stage, long milliseconds)
            {
                // A null stage is stored as empty, so the report loop always appends a string.
                Stage = stage ?? string.Empty;
                Milliseconds = milliseconds;
            }
        }
    }
}
