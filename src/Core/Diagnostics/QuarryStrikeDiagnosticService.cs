/*
 * Writes two read-only Quarry Strike reports from lines built by QuarryStrikeService: a text file
 * with a short header, a UTC timestamp and the service's summary lines, and a separate item table.
 * It runs only with full diagnostics enabled. An exception logs a warning on every failed run, and
 * if it happens while the item file is being written, the summary file already written stays in
 * place.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;

namespace Brivovel.Core.Diagnostics
{
    internal static class QuarryStrikeDiagnosticService
    {
        internal const string ReportFileName = "NORLAZO_QuarryStrike.txt";
        internal const string ItemReportFileName = "NORLAZO_QuarryStrikeItems.tsv";

        internal static void Write()
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                var lines = new List<string>();
                lines.Add("RALNEZO - QUARRY STRIKE DIAGNOSTIC");
                // "O" is the round-trip format, which keeps full precision and the UTC marker.
                lines.Add("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                lines.Add("ReadOnly=true");
                lines.Add(string.Empty);
                var quarryLines = QuarryStrikeService.BuildDiagnosticLines();
                for (var i = 0; i < quarryLines.Count; i++)
                    lines.Add(quarryLines[i]);

                System.IO.File.WriteAllLines(
                    DiagnosticReportPaths.GetPath(ReportFileName),
                    lines.ToArray());

                var itemLines = QuarryStrikeService.BuildDetailedDiagnosticLines();
                System.IO.File.WriteAllLines(
                    DiagnosticReportPaths.GetPath(ItemReportFileName),
                    ToArray(itemLines));
            }
            catch (Exception ex)
            {
                ModLog.Warning("[NORLAZO Diagnostics] Quarry Strike report failed: " + ex.Message);
            }
        }

        private static string[] ToArray(IList<string> values)
        {
            // A null or empty list gives an empty array, so the item file is still created, with
            // no lines.
            if (values == null || values.Count == 0)
                return new string[0];
            var result = new string[values.Count];
            for (var i = 0; i < values.Count; i++)
                result[i] = values[i];
            return result;
        }
    }
}
