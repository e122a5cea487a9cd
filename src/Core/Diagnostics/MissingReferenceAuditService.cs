/*
 * Scans ZNetScene.m_prefabs index by index and records three kinds of finding: null slots, prefabs
 * with an empty name, and names already seen at a lower index. The findings and their counts go to
 * a tab-separated report that each run overwrites, and a warning is logged when there is at least
 * one finding. A static flag allows one automatic run until Reset; manual runs bypass the flag.
 * Any exception during the scan or the write is logged and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Looks through the network scene's prefab list for empty slots, prefabs without a name and
    /// names listed twice. The automatic run after scene set-up happens once per session and only
    /// with full diagnostics; a manual run always reports.
    /// </summary>
    internal static class MissingReferenceAuditService
    {
        internal const string ReportFileName = "NORLAZO_MissingReferences.tsv";

        /// <summary>
        /// Set by the first automatic run that gets past the guards, and cleared only by Reset.
        /// </summary>
        private static bool _automaticRunDone;

        internal static void Reset()
        {
            _automaticRunDone = false;
        }

        internal static void RunAudit(ZNetScene scene, bool manual)
        {
            if (scene == null || scene.m_prefabs == null) return;
            // This check comes before the manual test, so a manual run also returns here when full
            // diagnostics are off.
            if (!UnboundConfig.FullDiagnosticsEnabled) return;
            if (!manual)
            {
                // The flag is set before the scan, so an automatic run that throws still counts as
                // done.
                if (_automaticRunDone) return;
                _automaticRunDone = true;
            }

            try
            {
                List<string> rows = new List<string>();
                HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
                int nullSlots = 0;
                for (int i = 0; i < scene.m_prefabs.Count; i++)
                {
                    GameObject prefab = scene.m_prefabs[i];
                    if (prefab == null)
                    {
                        nullSlots++;
                        rows.Add(i + "\t(null)\tEmptySlot");
                        continue;
                    }
                    // Unnamed prefabs are never added to seen, so they cannot produce
                    // DuplicateName rows.
                    if (string.IsNullOrEmpty(prefab.name))
                    {
                        rows.Add(i + "\t(unnamed)\tNoName");
                        continue;
                    }
                    // Names are compared ordinally, so names that differ only in case are
                    // separate. The first occurrence is not reported, and each later one is
                    // reported with its own index; a name at indices 3, 9 and 12 gives rows for 9
                    // and 12.
                    if (!seen.Add(prefab.name)) rows.Add(i + "\t" + prefab.name + "\tDuplicateName");
                }

                StringBuilder sb = new StringBuilder(4096);
                sb.AppendLine("RALNEZO - ZNETSCENE MISSING REFERENCE AUDIT");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine("Trigger=" + (manual ? "manual" : "scene-ready"));
                sb.AppendLine("Prefabs=" + scene.m_prefabs.Count);
                sb.AppendLine("EmptySlots=" + nullSlots);
                // Findings counts every row, including the empty slots already counted in
                // EmptySlots.
                sb.AppendLine("Findings=" + rows.Count);
                sb.AppendLine();
                sb.AppendLine("Index\tPrefab\tFinding");
                for (int i = 0; i < rows.Count; i++) sb.AppendLine(rows[i]);
                DiagnosticReportPaths.EnsureDirectory();
                System.IO.File.WriteAllText(DiagnosticReportPaths.GetPath(ReportFileName), sb.ToString(), new UTF8Encoding(false));
                if (rows.Count > 0)
                    ModLog.DiagnosticWarning("Diagnostics", "ZNetScene audit found " + rows.Count + " problem(s); see " + ReportFileName + ".");
            }
            catch (Exception ex)
            {
                ModLog.Warning("[NORLAZO Diagnostics] Missing reference audit failed: " + ex.Message);
            }
        }
    }
}
