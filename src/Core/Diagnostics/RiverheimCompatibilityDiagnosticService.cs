/*
 * Builds a text report on who owns the Harmony patches on a fixed list of world-generation,
 * world-save and network-handshake methods, and writes it to a report file. Write assembles the
 * header and ownership contract, then passes each entry of RiverheimOwnedTargets to InspectTarget.
 * InspectTarget finds every declared method with that name and hands each patch group to
 * ReportGroup, which classifies every patch and increments one of three counters shared through
 * ref parameters. A separate pass counts Riverheim patches on ZoneSystem.SetupLocations, and
 * WriteStackState records other known worldgen plugins. Only the count of NORLAZO-owned patches
 * decides PASS or FAIL, and a failed file write is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Brivovel.Core.Compatibility;
using HarmonyLib;

namespace Brivovel.Core.Diagnostics
{
    internal static class RiverheimCompatibilityDiagnosticService
    {
        /// <summary>
        /// Resolved through DiagnosticReportPaths.GetPath; each call to Write replaces the whole
        /// file with a freshly built report.
        /// </summary>
        private const string ReportFileName = "NORLAZO_RiverheimCompatibility.txt";

        /// <summary>
        /// Pairs a declaring type and method name with a label for the area that owns it. The label
        /// only fills the CONTRACT_OWNER column and plays no part in classifying patches.
        /// </summary>
        private sealed class Target
        {
            internal Type Type;
            internal string Method;
            internal string Owner;
            internal Target(Type type, string method, string owner) { Type = type; Method = method; Owner = owner; }
        }

        /// <summary>
        /// Entries are matched by method name only, so every overload of a listed name is
        /// inspected. A name the game build lacks produces a NOT_PRESENT_IN_THIS_GAME_BUILD row
        /// rather than an error.
        /// </summary>
        private static readonly Target[] RiverheimOwnedTargets = new[]
        {
            new Target(typeof(WorldGenerator), "Pregenerate", "Riverheim terrain pipeline"),
            new Target(typeof(WorldGenerator), "GetBiomeHeight", "Riverheim terrain renderer"),
            new Target(typeof(WorldGenerator), "GetHeight", "Riverheim terrain renderer"),
            new Target(typeof(WorldGenerator), "GetBiome", "Riverheim biome renderer"),
            new Target(typeof(WorldGenerator), "GetForestFactor", "Riverheim forestation renderer"),
            new Target(typeof(WorldGenerator), "GetAshlandsHeight", "Riverheim terrain renderer"),
            new Target(typeof(World), "LoadWorld", "Riverheim world metadata"),
            new Target(typeof(World), "GetCreateWorld", "Riverheim world metadata"),
            new Target(typeof(World), "SaveWorldFWLData", "Riverheim world metadata"),
            new Target(typeof(World), "SaveWorldMetaData", "Riverheim world metadata"),
            new Target(typeof(ZNet), "OnNewConnection", "Riverheim version handshake"),
            new Target(typeof(ZNet), "RPC_ClientHandshake", "Riverheim version handshake"),
            new Target(typeof(ZNet), "RPC_ServerHandshake", "Riverheim version handshake"),
            new Target(typeof(ZNet), "SendPeerInfo", "Riverheim version handshake"),
            new Target(typeof(ZNet), "RPC_PeerInfo", "Riverheim version handshake")
        };

        /// <summary>
        /// The three counters are filled only through the ref parameters of InspectTarget and
        /// ReportGroup. The SUMMARY block must therefore be written after the target loop, or it
        /// would show zeros.
        /// </summary>
        internal static void Write()
        {
            StringBuilder report = new StringBuilder(12288);
            report.AppendLine("RalneZo - Riverheim Compatibility");
            report.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
            report.AppendLine(RuntimeBuildIdentity.Describe());
            report.AppendLine("RiverheimLoaded=" + RiverheimCompatibilityService.Loaded);
            report.AppendLine("RiverheimVersion=" + RiverheimCompatibilityService.Version);
            report.AppendLine();
            report.AppendLine("OWNERSHIP CONTRACT");
            report.AppendLine("Riverheim=terrain generation; biome distribution; river/mountain/landmass generation; Riverheim world metadata; Riverheim network version handshake");
            report.AppendLine("NORLAZO=NORLAZO prefabs/items/recipes/build content; additive ZoneSystem locations/vegetation; NORLAZO runtime systems");
            report.AppendLine("Rule=NORLAZO must not patch or replace Riverheim-owned WorldGenerator/World/ZNet worldgen methods.");
            report.AppendLine("Rule=Riverheim does not own NORLAZO ZoneSystem location/vegetation content; vanilla placement evaluates that content against Riverheim's active terrain/biome results.");
            report.AppendLine();

            // Each counter counts individual patch rows, not targets. Two NORLAZO prefixes on one
            // method therefore add 2 to norlazoConflicts.
            int norlazoConflicts = 0;
            int riverheimRows = 0;
            int externalRows = 0;
            // Every row written by InspectTarget, ReportGroup and CountOwner keeps these six
            // tab-separated columns in this order, with "-" filling columns that do not apply.
            report.AppendLine("TARGET\tCONTRACT_OWNER\tPATCH_KIND\tPATCH_OWNER\tPRIORITY\tSTATUS");
            for (int i = 0; i < RiverheimOwnedTargets.Length; i++)
                InspectTarget(report, RiverheimOwnedTargets[i], ref norlazoConflicts, ref riverheimRows, ref externalRows);

            report.AppendLine();
            report.AppendLine("ZONE SYSTEM BOUNDARY");
            // InspectZoneSystemBoundary appends its own RIVERHEIM_BOUNDARY_CHANGED rows before
            // returning the count, so any such rows appear above this count line.
            int setupLocationsRiverheimRows = InspectZoneSystemBoundary(report);
            report.AppendLine("RiverheimPatchesOnZoneSystemSetupLocations=" + setupLocationsRiverheimRows);
            report.AppendLine("Expected=0 for Riverheim 1.2.1; if this becomes non-zero in a future Riverheim release, re-audit ordering before shipping.");
            report.AppendLine();
            report.AppendLine("KNOWN WORLDGEN STACK");
            // The state and note are written only when the plugin is loaded. For example, with
            // BetterContinents absent only "BetterContinentsLoaded=False" appears for it.
            WriteStackState(report, "ExpandWorldSize", RiverheimCompatibilityService.ExpandWorldSizeLoaded, "SUPPORTED_WITH_CONSTRAINTS", "Riverheim 1.2.1 contains EWS compatibility. World radius/edge and terrain+biome stretching still need to describe the same scale.");
            WriteStackState(report, "ExpandWorldData", RiverheimCompatibilityService.ExpandWorldDataLoaded, "OPERATOR_ACTION_REQUIRED", "Riverheim documentation requires EWD World Data and Biome Data to be disabled or EWD can override Riverheim biome distribution.");
            WriteStackState(report, "ExpandWorldRivers", RiverheimCompatibilityService.ExpandWorldRiversLoaded, "INCOMPATIBLE", "Riverheim replaces vanilla river generation; Expand World Rivers is not a compatible companion.");
            WriteStackState(report, "BetterContinents", RiverheimCompatibilityService.BetterContinentsLoaded, "INCOMPATIBLE", "Riverheim declares BetterContinents incompatible because both own terrain generation.");
            report.AppendLine();
            report.AppendLine("SUMMARY");
            report.AppendLine("NORLAZOPatchesOnRiverheimOwnedTargets=" + norlazoConflicts);
            report.AppendLine("RiverheimPatchRowsObserved=" + riverheimRows);
            report.AppendLine("OtherPatchRowsObserved=" + externalRows);
            // Riverheim and foreign rows never affect the verdict. One NORLAZO-owned patch of any kind
            // on any target gives FAIL.
            report.AppendLine("NORLAZORiverheimOwnershipBoundary=" + (norlazoConflicts == 0 ? "PASS" : "FAIL"));
            report.AppendLine("Note=Third-party patch rows are evidence for review, not automatically a conflict. NORLAZO never unpatches foreign owners.");

            // Only directory creation and the file write are guarded here. A failure is logged
            // under a fixed key and the report is lost for this call.
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                File.WriteAllText(DiagnosticReportPaths.GetPath(ReportFileName), report.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("RiverheimCompat:report-write", "[RiverheimCompat] Could not write compatibility report: " + ex.Message);
            }
        }

        /// <summary>
        /// A reflection failure while listing the type's methods becomes a single ERROR row, and no
        /// counter changes. A method that exists but has no patches writes no row at all. "found"
        /// only separates that silent case from a method that is truly absent.
        /// </summary>
        private static void InspectTarget(StringBuilder report, Target target, ref int norlazoConflicts, ref int riverheimRows, ref int externalRows)
        {
            List<MethodInfo> methods;
            try { methods = AccessTools.GetDeclaredMethods(target.Type); }
            catch (Exception ex)
            {
                report.AppendLine(target.Type.Name + "." + target.Method + "\t" + target.Owner + "\tINSPECTION\t-\t-\tERROR: " + ex.Message);
                return;
            }

            bool found = false;
            for (int i = 0; i < methods.Count; i++)
            {
                MethodInfo method = methods[i];
                // The method name is matched ordinally and case-sensitively, while patch owners
                // are later compared case-insensitively.
                if (method == null || !string.Equals(method.Name, target.Method, StringComparison.Ordinal)) continue;
                found = true;
                HarmonyLib.Patches patches = Harmony.GetPatchInfo(method);
                // A null result means Harmony holds no patch information for this overload. The
                // overload still counts as found, but nothing is written for it.
                if (patches == null) continue;
                ReportGroup(report, target, "Prefix", patches.Prefixes, ref norlazoConflicts, ref riverheimRows, ref externalRows);
                ReportGroup(report, target, "Postfix", patches.Postfixes, ref norlazoConflicts, ref riverheimRows, ref externalRows);
                ReportGroup(report, target, "Transpiler", patches.Transpilers, ref norlazoConflicts, ref riverheimRows, ref externalRows);
                ReportGroup(report, target, "Finalizer", patches.Finalizers, ref norlazoConflicts, ref riverheimRows, ref externalRows);
            }

            if (!found) report.AppendLine(target.Type.Name + "." + target.Method + "\t" + target.Owner + "\tMETHOD\t-\t-\tNOT_PRESENT_IN_THIS_GAME_BUILD");
        }

        /// <summary>
        /// Writes one row per patch and bumps exactly one counter for it. Patches with a null or
        /// empty owner are skipped, so they are neither written nor counted. Example: a Riverheim
        /// prefix on WorldGenerator.GetHeight writes "WorldGenerator.GetHeight, Riverheim terrain
        /// renderer, Prefix, owner, priority, RIVERHEIM_EXPECTED" and adds 1 to riverheimRows.
        /// </summary>
        private static void ReportGroup(StringBuilder report, Target target, string kind, IEnumerable<Patch> patches, ref int norlazoConflicts, ref int riverheimRows, ref int externalRows)
        {
            if (patches == null) return;
            foreach (Patch patch in patches)
            {
                if (patch == null || string.IsNullOrEmpty(patch.owner)) continue;
                string status;
                // Owner IDs compare case-insensitively. NORLAZO's own GUID is tested first, and only
                // those rows feed the PASS/FAIL verdict.
                if (string.Equals(patch.owner, Launch.PluginGUID, StringComparison.OrdinalIgnoreCase)) { status = "NORLAZO_CONFLICT"; norlazoConflicts++; }
                else if (string.Equals(patch.owner, RiverheimCompatibilityService.Guid, StringComparison.OrdinalIgnoreCase)) { status = "RIVERHEIM_EXPECTED"; riverheimRows++; }
                else { status = "FOREIGN_REVIEW"; externalRows++; }
                // Appends the row column by column with no separators inside the values. An owner
                // string containing a tab would therefore shift the columns.
                report.Append(target.Type.Name).Append('.').Append(target.Method).Append('\t');
                report.Append(target.Owner).Append('\t');
                report.Append(kind).Append('\t');
                report.Append(patch.owner).Append('\t');
                report.Append(patch.priority).Append('\t');
                report.AppendLine(status);
            }
        }

        /// <summary>
        /// Scans every declared ZoneSystem overload named SetupLocations and sums the Riverheim
        /// rows over all four patch kinds. Unlike InspectTarget, it has no guard of its own around
        /// the reflection call.
        /// </summary>
        private static int InspectZoneSystemBoundary(StringBuilder report)
        {
            int riverheimRows = 0;
            List<MethodInfo> methods = AccessTools.GetDeclaredMethods(typeof(ZoneSystem));
            for (int i = 0; i < methods.Count; i++)
            {
                MethodInfo method = methods[i];
                // Counts only Riverheim-owned patches. Patches by NORLAZO or others on SetupLocations
                // are not reported here.
                if (method == null || method.Name != "SetupLocations") continue;
                HarmonyLib.Patches patches = Harmony.GetPatchInfo(method);
                if (patches == null) continue;
                riverheimRows += CountOwner(report, "ZoneSystem.SetupLocations", "Prefix", patches.Prefixes, RiverheimCompatibilityService.Guid);
                riverheimRows += CountOwner(report, "ZoneSystem.SetupLocations", "Postfix", patches.Postfixes, RiverheimCompatibilityService.Guid);
                riverheimRows += CountOwner(report, "ZoneSystem.SetupLocations", "Transpiler", patches.Transpilers, RiverheimCompatibilityService.Guid);
                riverheimRows += CountOwner(report, "ZoneSystem.SetupLocations", "Finalizer", patches.Finalizers, RiverheimCompatibilityService.Guid);
            }
            return riverheimRows;
        }

        /// <summary>
        /// Writes a RIVERHEIM_BOUNDARY_CHANGED row for each patch whose owner matches
        /// case-insensitively, and returns how many rows it wrote. Null patches and other owners
        /// are skipped silently, and a null group returns 0.
        /// </summary>
        private static int CountOwner(StringBuilder report, string target, string kind, IEnumerable<Patch> patches, string owner)
        {
            if (patches == null) return 0;
            int count = 0;
            foreach (Patch patch in patches)
            {
                if (patch == null || !string.Equals(patch.owner, owner, StringComparison.OrdinalIgnoreCase)) continue;
                count++;
                report.Append(target).Append("\tNORLAZO location/vegetation boundary\t").Append(kind).Append('\t');
                report.Append(patch.owner).Append('\t').Append(patch.priority).AppendLine("\tRIVERHEIM_BOUNDARY_CHANGED");
            }
            return count;
        }

        /// <summary>
        /// Always writes the Loaded line. The State line, with its note after " | ", is added only
        /// when loaded is true.
        /// </summary>
        private static void WriteStackState(StringBuilder report, string plugin, bool loaded, string state, string note)
        {
            report.Append(plugin).Append("Loaded=").AppendLine(loaded.ToString());
            if (loaded) report.Append(plugin).Append("State=").Append(state).Append(" | ").AppendLine(note);
        }
    }
}
