/*
 * Keeps a session registry of optional patch classes and runtime features. Each entry is keyed by
 * a type full name or feature string and is in one of three states. The mark methods raise
 * severity but do not lower it. MarkAvailable never replaces an entry that is not available,
 * MarkRuntimeDegraded never replaces a critical failure, and MarkCriticalFailure replaces
 * anything. The counts, the summary, IsAvailable and the release check all read the same
 * dictionary, and Reset empties it.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// One record per key. Reason is empty for available entries and holds the innermost exception
    /// message or a default text otherwise.
    /// </summary>
    internal sealed class HarmonyPatchHealthEntry
    {
        internal string Name;
        internal HarmonyPatchAvailability State;
        internal string Reason;
    }

    /// <summary>
    /// Records whether individual optional Harmony patch classes are active for this session.
    /// A missing vanilla target disables only that compatibility feature; critical failures remain loud.
    /// </summary>
    internal static class HarmonyPatchHealthService
    {
        /// <summary>
        /// Keys are compared ordinally, so type full names must match exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, HarmonyPatchHealthEntry> Entries = new Dictionary<string, HarmonyPatchHealthEntry>(StringComparer.Ordinal);

        /// <summary>
        /// Both counts are computed by scanning all entries on each access; nothing is cached.
        /// </summary>
        internal static int DisabledCount
        {
            get
            {
                int count = 0;
                foreach (HarmonyPatchHealthEntry entry in Entries.Values)
                    if (entry.State == HarmonyPatchAvailability.DisabledByCompatibility) count++;
                return count;
            }
        }

        internal static int CriticalFailureCount
        {
            get
            {
                int count = 0;
                foreach (HarmonyPatchHealthEntry entry in Entries.Values)
                    if (entry.State == HarmonyPatchAvailability.CriticalFailure) count++;
                return count;
            }
        }

        internal static void Reset() { Entries.Clear(); }

        internal static bool IsAvailable(Type patchType)
        {
            HarmonyPatchHealthEntry entry;
            // Returns false for a null type and for a type never marked, so an unregistered patch
            // reads as unavailable.
            return patchType != null && Entries.TryGetValue(patchType.FullName, out entry) && entry.State == HarmonyPatchAvailability.Available;
        }

        internal static void MarkAvailable(Type patchType)
        {
            if (patchType == null) return;
            MarkAvailable(patchType.FullName);
        }

        internal static void MarkAvailable(string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            HarmonyPatchHealthEntry existing;
            // For example, MarkDisabled(X) followed by MarkAvailable(X) leaves X disabled with its
            // original reason.
            if (Entries.TryGetValue(name, out existing) && existing.State != HarmonyPatchAvailability.Available) return;
            Entries[name] = new HarmonyPatchHealthEntry
            {
                Name = name,
                State = HarmonyPatchAvailability.Available,
                Reason = string.Empty
            };
        }

        internal static void MarkDisabled(Type patchType, Exception exception)
        {
            // Every null patch type shares the "<unknown patch>" key, so such failures overwrite
            // one another.
            string name = patchType != null ? patchType.FullName : "<unknown patch>";
            string reason = exception != null && exception.GetBaseException() != null ? exception.GetBaseException().Message : "runtime target/API unavailable";
            MarkRuntimeDegraded(name, reason);
        }

        /// <summary>
        /// Marks one optional runtime capability as degraded. A critical patch-failure marker is never
        /// downgraded by a later optional threshold/API check.
        /// </summary>
        internal static void MarkRuntimeDegraded(string feature, string reason)
        {
            if (string.IsNullOrEmpty(feature)) feature = "<unknown feature>";
            if (string.IsNullOrEmpty(reason)) reason = "runtime compatibility check failed";
            HarmonyPatchHealthEntry existing;
            // Marking an already degraded feature again replaces its reason. The warning key
            // includes the feature, so only the first degrade of that feature is logged.
            if (Entries.TryGetValue(feature, out existing) && existing.State == HarmonyPatchAvailability.CriticalFailure) return;
            Entries[feature] = new HarmonyPatchHealthEntry
            {
                Name = feature,
                State = HarmonyPatchAvailability.DisabledByCompatibility,
                Reason = reason
            };
            ModLog.WarningOnce("feature-disabled-by-compatibility:" + feature, "[Compatibility] Disabled optional NORLAZO feature for this session: " + feature + " :: " + reason);
        }

        /// <summary>
        /// Overwrites any existing state and logs nothing here. Critical entries are reported
        /// through AppendReleaseValidation.
        /// </summary>
        internal static void MarkCriticalFailure(Type patchType, Exception exception)
        {
            string name = patchType != null ? patchType.FullName : "<unknown critical patch>";
            string reason = exception != null && exception.GetBaseException() != null ? exception.GetBaseException().Message : "critical runtime target/API unavailable";
            Entries[name] = new HarmonyPatchHealthEntry
            {
                Name = name,
                State = HarmonyPatchAvailability.CriticalFailure,
                Reason = reason
            };
        }

        internal static string GetDiagnosticSummary()
        {
            int available = 0;
            int disabled = 0;
            int critical = 0;
            foreach (HarmonyPatchHealthEntry entry in Entries.Values)
            {
                // Anything that is neither available nor disabled falls into the critical count.
                if (entry.State == HarmonyPatchAvailability.Available) available++;
                else if (entry.State == HarmonyPatchAvailability.DisabledByCompatibility) disabled++;
                else critical++;
            }
            return "PatchHealth available=" + available + ", disabled=" + disabled + ", critical=" + critical;
        }
        /// <summary>
        /// Adds to the caller's totals: one error per critical entry and one warning per degraded
        /// entry, each logged with its reason. For example, errors=0 and warnings=3 with 2 critical
        /// entries and 1 degraded entry end as errors=2 and warnings=4.
        /// </summary>
        internal static void AppendReleaseValidation(ref int errors, ref int warnings)
        {
            foreach (HarmonyPatchHealthEntry entry in Entries.Values)
            {
                if (entry.State == HarmonyPatchAvailability.CriticalFailure)
                {
                    errors++;
                    ModLog.Error("[NORLAZO ReleaseValidation] FAIL: critical Harmony feature unavailable: " + entry.Name + " :: " + entry.Reason);
                }
                else if (entry.State == HarmonyPatchAvailability.DisabledByCompatibility)
                {
                    warnings++;
                    ModLog.Warning("[NORLAZO ReleaseValidation] WARN: optional feature degraded for this session: " + entry.Name + " :: " + entry.Reason);
                }
            }
        }
    }
}
