/*
 * Produces a one-line identity string for the loaded plugin assembly and can write it, with a UTC
 * timestamp and the report directory, to its own report file. Describe also serves as a header
 * line in other diagnostic reports.
 */
using BepInEx;
using System;
using System.IO;
using System.Text;

namespace Brivovel.Core.Diagnostics
{
    internal static class RuntimeBuildIdentity
    {
        private const string ReportFileName = "NORLAZO_RuntimeIdentity.txt";

        /// <summary>
        /// The fixed product label is followed by the assembly version, or "unknown" when the
        /// version is null, and the module version id in hyphenated "D" form. The id lets two
        /// reports be tied to the same loaded module even when the version numbers match.
        /// </summary>
        internal static string Describe()
        {
            System.Reflection.Assembly assembly = typeof(Launch).Assembly;
            Version version = assembly.GetName().Version;
            Guid moduleId = assembly.ManifestModule.ModuleVersionId;
            return "RalneZo 2.1.1" +
                " | assembly=" + (version != null ? version.ToString() : "unknown") +
                " | mvid=" + moduleId.ToString("D");
        }

        /// <summary>
        /// Returns the written path on success and an empty string on any failure, so callers can
        /// test for an empty result. The file is UTF-8 without a byte-order mark.
        /// </summary>
        internal static string WriteDiagnosticStamp()
        {
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                string path = DiagnosticReportPaths.GetPath(ReportFileName);
                StringBuilder report = new StringBuilder(512);
                report.AppendLine("RALNEZO RUNTIME IDENTITY");
                report.AppendLine("UTC=" + DateTime.UtcNow.ToString("O"));
                report.AppendLine("Identity=" + Describe());
                report.AppendLine("ReportDirectory=" + DiagnosticReportPaths.DirectoryPath);
                File.WriteAllText(path, report.ToString(), new UTF8Encoding(false));
                return path;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("runtime-identity-write-failed", "Could not write NORLAZO runtime identity report: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
