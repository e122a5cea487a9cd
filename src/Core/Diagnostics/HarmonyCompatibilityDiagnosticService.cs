/*
 * Builds, once per session until Reset, a tab-separated report of every Harmony patch not owned by
 * NORLAZO on a fixed list of game methods, followed by totals of external rows and inspection
 * errors. The builder and both counters are static. ReportOnce creates them and Report and
 * ReportGroup append to them, so those two only write while ReportOnce is running. The builder is
 * dropped in finally after the write. A failure to inspect one method is recorded as an error row,
 * and the remaining targets are still reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using HarmonyLib;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Snapshots Harmony ownership for NORLAZO's high-risk shared targets. This is diagnostic only:
    /// NORLAZO never removes or blocks another mod's patch.
    /// </summary>
    internal static class HarmonyCompatibilityDiagnosticService
    {
        private const string ReportFileName = "NORLAZO_HarmonyCompatibility.txt";
        /// <summary>
        /// Set before the report is built, so a failed file write is not retried until Reset.
        /// </summary>
        private static bool _reported;
        /// <summary>
        /// Non-null only while ReportOnce runs. ReportGroup checks it and writes nothing outside
        /// that window.
        /// </summary>
        private static StringBuilder _report;
        private static int _externalPatchCount;
        private static int _inspectionErrorCount;

        internal static void Reset()
        {
            _reported = false;
            _report = null;
            _externalPatchCount = 0;
            _inspectionErrorCount = 0;
        }

        internal static void ReportOnce()
        {
            // The flag is not set when diagnostics are off, so a later call after they are enabled
            // still produces the report.
            if (_reported || !Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            _reported = true;
            _report = new StringBuilder(8 * 1024);
            _externalPatchCount = 0;
            _inspectionErrorCount = 0;
            _report.AppendLine("RalneZo - Harmony Compatibility");
            _report.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
            _report.AppendLine(RuntimeBuildIdentity.Describe());
            _report.AppendLine();
            _report.AppendLine("Target\tPatchKind\tOwner\tPriority");

            Report(typeof(Player), "GetBodyArmor");
            Report(typeof(HitData.DamageTypes), "ApplyArmor");
            Report(typeof(Player), "DamageArmorDurability");
            Report(typeof(Inventory), "IsTeleportable");
            Report(typeof(Humanoid), "EquipItem");
            Report(typeof(Humanoid), "UnequipItem");
            Report(typeof(Humanoid), "SetupEquipment");
            Report(typeof(Attack), "Start");
            Report(typeof(Character), "Damage");
            Report(typeof(Character), "RPC_Damage");
            Report(typeof(Player), "RaiseSkill");
            Report(typeof(Skills), "RaiseSkill");
            Report(typeof(Player), "OnInventoryChanged");
            Report(typeof(Projectile), "OnHit");
            Report(typeof(WearNTear), "Awake");
            Report(typeof(WearNTear), "Damage");
            Report(typeof(InventoryGui), "UpdateRecipeList");
            Report(typeof(ItemDrop.ItemData), "GetTooltip");
            Report(typeof(ObjectDB), "Awake");
            Report(typeof(ObjectDB), "CopyOtherDB");
            Report(typeof(ZNetScene), "Awake");

            _report.AppendLine();
            // The totals are written after every target, so they cover all rows above. A count of
            // 0 with no errors means no foreign patches were found on these methods.
            _report.AppendLine("ExternalPatchRows=" + _externalPatchCount);
            _report.AppendLine("InspectionErrors=" + _inspectionErrorCount);
            _report.AppendLine("Note=External ownership is informational. NORLAZO does not unpatch or block foreign patches.");

            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                File.WriteAllText(DiagnosticReportPaths.GetPath(ReportFileName), _report.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("HarmonyCompat:report-write", "[HarmonyCompat] Could not write " + ReportFileName + ": " + ex.Message);
            }
            finally
            {
                // The builder is released even if the write failed. No later call can append to a
                // stale report.
                _report = null;
            }
        }

        private static void Report(Type type, string methodName)
        {
            try
            {
                // The whole method lookup is inside the try. Any exception counts as one
                // inspection error for this target, and the loop moves on to the next target.
                List<MethodInfo> methods = AccessTools.GetDeclaredMethods(type);
                for (int m = 0; m < methods.Count; m++)
                {
                    MethodInfo method = methods[m];
                    // Ordinal name equality that ignores signatures, so all overloads of the name
                    // are reported under one label.
                    if (method == null || method.Name != methodName)
                        continue;
                    HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
                    if (info == null)
                        continue;
                    // The row uses the short type name, so the nested HitData.DamageTypes appears
                    // as "DamageTypes.ApplyArmor". Error rows use the full type name instead.
                    string target = type.Name + "." + methodName;
                    ReportGroup(target, "Prefix", info.Prefixes);
                    ReportGroup(target, "Postfix", info.Postfixes);
                    ReportGroup(target, "Transpiler", info.Transpilers);
                    ReportGroup(target, "Finalizer", info.Finalizers);
                }
            }
            catch (Exception ex)
            {
                _inspectionErrorCount++;
                if (_report != null)
                {
                    // The leading "#" marks the row as an error rather than a patch row. It still
                    // has tab-separated fields: target, then message.
                    _report.Append("# INSPECTION_ERROR\t");
                    _report.Append(type.FullName);
                    _report.Append('.');
                    _report.Append(methodName);
                    _report.Append('\t');
                    _report.AppendLine(ex.Message);
                }
                // The key includes the type and method, so each failing target is warned about
                // once per session.
                ModLog.WarningOnce("HarmonyCompat:" + type.FullName + "." + methodName,
                                   "[HarmonyCompat] Could not inspect " + type.FullName + "." + methodName + ": " + ex.Message);
            }
        }

        private static void ReportGroup(string target, string kind, IEnumerable<Patch> patches)
        {
            if (patches == null || _report == null)
                return;
            foreach (Patch patch in patches)
            {
                // NORLAZO's own patches are skipped by an exact, case-sensitive id match. Every other
                // owner counts as external.
                if (patch == null || string.IsNullOrEmpty(patch.owner) || patch.owner == "brivovel.beldevio.RalneZo")
                    continue;
                // Counts each written row, so a plugin with a prefix and a postfix on one method
                // adds 2.
                _externalPatchCount++;
                _report.Append(target);
                _report.Append('\t');
                _report.Append(kind);
                _report.Append('\t');
                _report.Append(patch.owner);
                _report.Append('\t');
                // Priority is written as the integer value Harmony stores on the patch.
                _report.AppendLine(patch.priority.ToString());
            }
        }
    }
}
