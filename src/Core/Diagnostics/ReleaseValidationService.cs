/*
 * Collects the number of missing declared prefabs in each release class, the count of loaded
 * items, and whether an English table exists. It writes these as key=value lines to a text report.
 * It returns the pass result along with a console line that includes the report path. Only missing
 * required prefabs, the item count and English decide the result; the optional and legacy counts
 * are only reported.
 */
using System;
using System.Text;
using Brivovel.Core.Assets;
using Brivovel.Core.Translation;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// A release check that runs without Debug Mode: the bundle loaded items, no required declared
    /// prefab is missing, and the English table is shipped. The result and the report path come
    /// back as one line for the console.
    /// </summary>
    internal static class ReleaseValidationService
    {
        internal const string ReportFileName = "NORLAZO_ReleaseValidation.txt";

        internal static bool Run(out string message)
        {
            try
            {
                int required = AssetLoader.CountMissingDeclared(AssetReleaseClass.Required);
                int optional = AssetLoader.CountMissingDeclared(AssetReleaseClass.Optional);
                int legacy = AssetLoader.CountMissingDeclared(AssetReleaseClass.LegacyDormant);
                int items = AssetRegistry.Items.Count;
                // The lookup ignores case, because BrivovelTranslator stores language names with a
                // case-insensitive comparer.
                bool english = BrivovelTranslator.getLanguage("English") != null;
                // The check passes only when no required prefab is missing, at least one item is
                // loaded, and English exists. For example, required=0, items=120 and english=false
                // fails.
                bool passed = required == 0 && items > 0 && english;

                StringBuilder sb = new StringBuilder(1024);
                sb.AppendLine("RALNEZO - RELEASE VALIDATION");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine("Passed=" + passed);
                sb.AppendLine("LoadedItems=" + items);
                sb.AppendLine("MissingRequiredPrefabs=" + required);
                sb.AppendLine("MissingOptionalPrefabs=" + optional);
                sb.AppendLine("MissingLegacyPrefabs=" + legacy);
                sb.AppendLine("EnglishTranslations=" + english);
                DiagnosticReportPaths.EnsureDirectory();
                string path = DiagnosticReportPaths.GetPath(ReportFileName);
                System.IO.File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));

                // On success or failure alike, the message carries the full report path along with
                // every count.
                message = "[NORLAZO] Release validation " + (passed ? "passed" : "FAILED") +
                    ": items=" + items + ", missingRequired=" + required + ", missingOptional=" + optional +
                    ", missingLegacy=" + legacy + ", english=" + english + ". Report: " + path;
                return passed;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the write, gives a failed result, and the
                // message holds the base exception's text. The warning is logged through
                // WarningOnce under one fixed key, so it is the same key for every failure.
                message = "[NORLAZO] Release validation failed: " + ex.GetBaseException().Message;
                ModLog.WarningOnce("norlazo-release-validation-failed", message);
                return false;
            }
        }
    }
}
