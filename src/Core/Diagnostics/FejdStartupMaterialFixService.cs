/*
 * Holds two independent run-once actions, each guarded by its own static flag.
 * ReportHarmonyCompatibilityOnce logs, at debug level, the runtime type of one FejdStartup field
 * and the Harmony owners and patch counts of two FejdStartup methods; it runs only when full
 * diagnostics are enabled. RunOnce runs the shader material fix. Reset clears both flags so both
 * actions can run again. The diagnostic part only logs and does not touch startup state.
 */
using System;
using System.Reflection;
using Brivovel.Core.Configuration;
using HarmonyLib;

namespace Brivovel.Core.Diagnostics
{
    internal static class FejdStartupMaterialFixService
    {
        private static bool _done;
        private static bool _compatibilityReported;

        internal static void ReportHarmonyCompatibilityOnce()
        {
            if (_compatibilityReported || !UnboundConfig.FullDiagnosticsEnabled) return;
            // The flag is set only after the config check, so a call while diagnostics are off
            // does not use up the single run. Setting it before the try means a failed inspection
            // is not retried.
            _compatibilityReported = true;
            try
            {
                FieldInfo field = AccessTools.Field(typeof(FejdStartup), "m_connectionFailedError");
                // Prints "<missing>" when the field cannot be found by name.
                string fieldType = field != null && field.FieldType != null ? field.FieldType.FullName : "<missing>";
                ModLog.Debug("FejdStartupCompat", "m_connectionFailedError runtime type='" + fieldType + "'.");
                ReportPatchOwners("FejdStartup.Start", AccessTools.Method(typeof(FejdStartup), "Start"));
                ReportPatchOwners("FejdStartup.ShowConnectError", AccessTools.Method(typeof(FejdStartup), "ShowConnectError"));
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("fejd-startup-compat-diagnostic-failed",
                    "[FejdStartupCompat] Failed to inspect Harmony ownership. This diagnostic failure does not modify startup behavior: " + ex);
            }
        }

        private static void ReportPatchOwners(string label, MethodBase original)
        {
            if (original == null)
            {
                // The warning key includes the label, so each unresolved method is warned about
                // once.
                ModLog.WarningOnce("fejd-startup-target-missing:" + label,
                    "[FejdStartupCompat] Could not resolve " + label + " in the current Valheim assembly.");
                return;
            }
            HarmonyLib.Patches patchInfo = Harmony.GetPatchInfo(original);
            // An unpatched method, or one with an empty owner list, gets a single debug line and
            // no counts.
            if (patchInfo == null || patchInfo.Owners == null || patchInfo.Owners.Count == 0)
            {
                ModLog.Debug("FejdStartupCompat", label + " has no Harmony owners.");
                return;
            }
            string owners = string.Join(", ", patchInfo.Owners);
            ModLog.Debug("FejdStartupCompat", label + " is patched by Harmony owner(s): " + owners +
                ". Prefixes=" + patchInfo.Prefixes.Count + ", Postfixes=" + patchInfo.Postfixes.Count +
                ", Transpilers=" + patchInfo.Transpilers.Count + ", Finalizers=" + patchInfo.Finalizers.Count +
                ". Ownership is informational unless startup later reports a compatibility exception.");
        }

        internal static void RunOnce()
        {
            // The flag is set before the fix runs, so an exception from RunMaterialFix does not
            // cause another attempt on the next call.
            if (_done) return;
            _done = true;
            Assets.ShaderReplacment.RunMaterialFix();
            ModLog.DiagnosticInfo("Shader", "ShaderReplacement.RunMaterialFix executed on FejdStartup.Start.");
        }

        internal static void Reset()
        {
            _done = false;
            _compatibilityReported = false;
        }
    }
}
