/*
 * Builds report locations under the BepInEx config folder in a subdirectory with a fixed name; the
 * diagnostic services write their reports through GetPath after calling EnsureDirectory.
 */
namespace Brivovel.Core.Diagnostics
{
    internal static class DiagnosticReportPaths
    {
        internal const string DirectoryName = "RalneZo-diagnostics";

        internal static string DirectoryPath
        {
            get { return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, DirectoryName); }
        }

        internal static string GetPath(string fileName)
        {
            return System.IO.Path.Combine(DirectoryPath, fileName);
        }

        internal static string EnsureDirectory()
        {
            // CreateDirectory is a no-op when the folder already exists, so every writer can call
            // this before each write.
            System.IO.Directory.CreateDirectory(DirectoryPath);
            return DirectoryPath;
        }
    }
}
