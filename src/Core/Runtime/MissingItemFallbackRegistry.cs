/*
 * Collects item IDs that could not be resolved, together with the set of contexts each was
 * referenced from, without substituting anything. FlushSummary logs only ID/context pairs not
 * reported by an earlier flush and then rewrites a TSV report of everything recorded so far; both
 * need full diagnostics enabled. Reset clears both the recorded IDs and the reported pairs, so
 * later flushes report everything again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Runtime
{
    /// <summary>
    /// Diagnostic registry for unresolved item references; no substitute item
    /// is applied.
    /// </summary>
    internal static class MissingItemFallbackRegistry
    {
        private static readonly Dictionary<string, HashSet<string>> Missing =
            new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        /// <summary>
        /// Holds the item ID and context joined by a newline, one entry per pair already logged, so
        /// repeated flushes stay quiet.
        /// </summary>
        private static readonly HashSet<string> ReportedContexts =
            new HashSet<string>(StringComparer.Ordinal);

        internal static int Count
        {
            get { return Missing.Count; }
        }

        internal static bool HasEntries
        {
            get { return Missing.Count > 0; }
        }

        internal static void Record(string itemId, string context = null)
        {
            // Blank IDs and the exact ID "Wood" are never recorded.
            if (string.IsNullOrWhiteSpace(itemId) || string.Equals(itemId, "Wood", StringComparison.Ordinal))
                return;

            HashSet<string> contexts;
            if (!Missing.TryGetValue(itemId, out contexts))
            {
                contexts = new HashSet<string>(StringComparer.Ordinal);
                Missing.Add(itemId, contexts);
            }

            // Contexts are trimmed and blank ones are grouped as "<unspecified>"; the set drops
            // duplicates.
            contexts.Add(string.IsNullOrWhiteSpace(context) ? "<unspecified>" : context.Trim());
        }

        internal static void FlushSummary()
        {
            // Records keep accumulating while diagnostics are off and are reported once
            // diagnostics are enabled.
            if (!UnboundConfig.FullDiagnosticsEnabled || Missing.Count == 0)
                return;

            List<string> identifiers = new List<string>(Missing.Keys);
            identifiers.Sort(StringComparer.Ordinal);
            List<string> newIdentifiers = new List<string>();
            Dictionary<string, List<string>> newContexts = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            for (int i = 0; i < identifiers.Count; i++)
            {
                string itemId = identifiers[i];
                HashSet<string> contexts = Missing[itemId];
                List<string> newContextList = new List<string>();
                foreach (string context in contexts)
                {
                    // Keying on both parts means the same context under two different IDs counts
                    // as two separate pairs.
                    string key = itemId + "\n" + context;
                    if (ReportedContexts.Add(key))
                        newContextList.Add(context);
                }

                // An ID whose contexts were all logged before is left out of this flush entirely.
                if (newContextList.Count == 0)
                    continue;

                newContextList.Sort(StringComparer.Ordinal);
                newIdentifiers.Add(itemId);
                newContexts[itemId] = newContextList;
            }

            if (newIdentifiers.Count == 0)
                return;

            // Example: 11 IDs with new contexts log the first 8 in ordinal order, followed by "
            // ... +3 more".
            int displayCount = Math.Min(8, newIdentifiers.Count);
            string[] displayNames = newIdentifiers.GetRange(0, displayCount).ToArray();
            string displaySuffix = newIdentifiers.Count > displayCount ? " ... +" + (newIdentifiers.Count - displayCount) + " more" : string.Empty;
            ModLog.DiagnosticInfo("Content", newIdentifiers.Count + " unresolved item ID(s) disabled dependent recipes/pieces; no fallback was applied: " +
                string.Join(", ", displayNames) + displaySuffix + ". Enable Full Diagnostics / run norlazo_diag for contexts.");

            for (int i = 0; i < newIdentifiers.Count; i++)
            {
                string itemId = newIdentifiers[i];
                ModLog.DiagnosticInfo("Content", "Unresolved item '" + itemId + "' contexts: " +
                    string.Join(" | ", newContexts[itemId].ToArray()));
            }

            // The report is passed every recorded ID, including ones logged earlier, and the file
            // is overwritten on each flush.
            if (UnboundConfig.FullDiagnosticsEnabled)
                WriteDiagnosticReport(identifiers);
        }

        private static void WriteDiagnosticReport(List<string> itemIds)
        {
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                string path = DiagnosticReportPaths.GetPath("NORLAZO_UnresolvedItems.tsv");
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    writer.WriteLine("ItemId\tContexts");
                    for (int i = 0; i < itemIds.Count; i++)
                    {
                        string itemId = itemIds[i];
                        // Contexts are copied into a list before sorting, so the stored set is
                        // left unchanged.
                        List<string> contexts = new List<string>(Missing[itemId]);
                        contexts.Sort(StringComparer.Ordinal);
                        writer.Write(itemId);
                        writer.Write('\t');
                        writer.WriteLine(string.Join(" | ", contexts.ToArray()));
                    }
                }

                ModLog.DiagnosticInfo("Content", "Unresolved-item report: " + path);
            }
            catch (Exception ex)
            {
                // Write failures are not rethrown; they are logged once, under a fixed key, for
                // the session.
                ModLog.DebugOnce("unresolved-item-report-failed", "Content", "Could not write unresolved-item diagnostic report: " + ex.GetBaseException().Message);
            }
        }

        internal static void Reset()
        {
            Missing.Clear();
            ReportedContexts.Clear();
        }
    }
}
