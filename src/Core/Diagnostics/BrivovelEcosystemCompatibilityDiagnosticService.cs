/*
 * When full diagnostics are on, builds a tab-separated table with one row per descriptor in
 * BrivovelModRegistry.All. Each row joins the descriptor's own fields with the registry's loaded
 * state for its Id. The table is written as UTF-8 without a byte order mark to the diagnostic
 * report folder. Any exception while building or writing is caught and logged as a warning, so a
 * failed report does not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivovel.Core.Compatibility;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Writes which related mods are loaded, with the role and ownership contract of each.
    /// </summary>
    internal static class BrivovelEcosystemCompatibilityDiagnosticService
    {
        internal const string ReportFileName = "NORLAZO_EcosystemCompatibility.tsv";

        internal static void Write()
        {
            // With full diagnostics off, nothing is built and any earlier report file is left as
            // it was.
            if (!Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            try
            {
                StringBuilder sb = new StringBuilder(4096);
                sb.AppendLine("RALNEZO - RELATED MOD COMPATIBILITY");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine();
                sb.AppendLine("Id\tDisplayName\tGuid\tRole\tLoaded\tLoadedGuid\tLoadedName\tVersion\tOwnershipContract");
                IReadOnlyList<BrivovelModDescriptor> descriptors = BrivovelModRegistry.All;
                for (int i = 0; i < descriptors.Count; i++)
                {
                    BrivovelModDescriptor descriptor = descriptors[i];
                    // Null entries in the table are skipped, so the report can have fewer rows
                    // than the descriptor table has entries.
                    if (descriptor == null) continue;
                    BrivovelModState state = BrivovelModRegistry.GetState(descriptor.Id);
                    // A missing state counts as not loaded. The three loaded-mod columns are then
                    // empty but keep their tabs, so every row still has the nine columns of the
                    // header.
                    bool loaded = state != null && state.Loaded;
                    sb.Append(descriptor.Id).Append('\t')
                        .Append(descriptor.DisplayName).Append('\t')
                        .Append(descriptor.Guid).Append('\t')
                        .Append(descriptor.Role).Append('\t')
                        .Append(loaded).Append('\t')
                        .Append(loaded ? state.LoadedGuid : string.Empty).Append('\t')
                        .Append(loaded ? state.LoadedName : string.Empty).Append('\t')
                        .Append(loaded ? state.Version : string.Empty).Append('\t')
                        .Append(descriptor.OwnershipContract).AppendLine();
                }

                // The folder is ensured before writing. WriteAllText replaces an earlier report of
                // the same name rather than adding to it.
                DiagnosticReportPaths.EnsureDirectory();
                System.IO.File.WriteAllText(DiagnosticReportPaths.GetPath(ReportFileName), sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                ModLog.Warning("[NORLAZO Diagnostics] Related mod compatibility report failed: " + ex.Message);
            }
        }
    }
}
