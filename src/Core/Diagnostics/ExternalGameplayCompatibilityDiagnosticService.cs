/*
 * Writes a tab-separated report of the Harmony patches on a fixed list of game methods. Rows are
 * limited to four known plugins and NORLAZO's own Harmony id. Above the rows it writes loaded,
 * GUID and version lines for each plugin, taken from ExternalGameplayCompatibilityService, and
 * fixed ownership notes. Write has no config check of its own; DiagnosticsCoordinator calls it
 * only in the extended branch. ReportTarget inspects each method name, and ReportGroup filters and
 * writes one row per patch. Identify turns a GUID into a display name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using HarmonyLib;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Captures the active Harmony owners for a small set of high-risk runtime methods shared with
    /// external gameplay mods. It is deliberately bounded: it does not walk every method in the game,
    /// mutate foreign patches or synthesize hard dependencies.
    /// </summary>
    internal static class ExternalGameplayCompatibilityDiagnosticService
    {
        private const string ReportFileName = "NORLAZO_ExternalGameplayCompatibility.txt";

        internal static void Write()
        {
            // The capacity is only the starting size; the builder grows if more rows are appended.
            StringBuilder report = new StringBuilder(12288);
            report.AppendLine("RalneZo - External Gameplay Compatibility");
            report.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
            report.AppendLine(RuntimeBuildIdentity.Describe());
            report.AppendLine();
            // The GUID line is always written. The version is looked up only when the loaded flag
            // is true.
            WritePlugin(report, "SkillsReworked", "M2Valheim.SkillsReworked", Compatibility.ExternalGameplayCompatibilityService.SkillsReworkedLoaded);
            WritePlugin(report, "OdinHorse", "Raelaziel.OdinHorse", Compatibility.ExternalGameplayCompatibilityService.OdinHorseLoaded);
            WritePlugin(report, "BetterArchery", "ishid4.mods.betterarchery", Compatibility.ExternalGameplayCompatibilityService.BetterArcheryLoaded);
            WritePlugin(report, "WindstridesBowAnimations", "windstride.bowanimations", Compatibility.ExternalGameplayCompatibilityService.WindstridesBowAnimationsLoaded);
            report.AppendLine();
            report.AppendLine("OWNERSHIP GUARDS");
            // These ownership lines are fixed text. They do not check whether the described
            // behavior is active.
            report.AppendLine("SkillsReworked=Owns skill/attribute progression and skill cheat semantics when loaded. NORLAZO continues to register Throwing identity and emit normal RaiseSkill events, but does not directly cheat-level Throwing or show use-based Throwing XP notifications.");
            report.AppendLine("BetterArchery=Owns retrievable arrow/bolt behavior when loaded. NORLAZO arrow-recovery state is suppressed; NORLAZO permanent thrown weapons and other throwable recovery remain active.");
            report.AppendLine("OdinHorse=Owns mounted combat and its authored rae_HorseCart pin. NORLAZO Combat Flow is disabled while attached; NORLAZO permanent thrown-weapon recovery yields while attached; rae_HorseCart is excluded from generic NORLAZO cart pins.");
            report.AppendLine("WindstridesBowAnimations=Owns bow pose/held-arrow visual animation. NORLAZO does not alter that animator ownership and adds no runtime override.");
            report.AppendLine();
            report.AppendLine("HARMONY OVERLAP EVIDENCE");
            report.AppendLine("Target\tPatchKind\tPatchOwner\tPriority\tKnownPlugin");
            // Each target is inspected on its own. A method with no Harmony patches adds no rows,
            // so an empty section after the header means no patches from the listed owners.
            ReportTarget(report, typeof(Skills), "RaiseSkill");
            ReportTarget(report, typeof(Skills), "GetSkillDef");
            ReportTarget(report, typeof(Skills), "CheatRaiseSkill");
            ReportTarget(report, typeof(Skills), "CheatResetSkill");
            ReportTarget(report, typeof(Projectile), "Setup");
            ReportTarget(report, typeof(Projectile), "OnHit");
            ReportTarget(report, typeof(Attack), "Start");
            ReportTarget(report, typeof(Attack), "GetProjectileSpawnPoint");
            ReportTarget(report, typeof(Humanoid), "EquipItem");
            ReportTarget(report, typeof(Humanoid), "UnequipItem");
            ReportTarget(report, typeof(Humanoid), "SetupEquipment");
            ReportTarget(report, typeof(Player), "SetControls");
            ReportTarget(report, typeof(Character), "Damage");
            ReportTarget(report, typeof(Vagon), "Awake");
            ReportTarget(report, typeof(Vagon), "FixedUpdate");
            ReportTarget(report, typeof(Vagon), "UpdateMass");
            ReportTarget(report, typeof(Tameable), "Awake");
            ReportTarget(report, typeof(Procreation), "Awake");
            ReportTarget(report, typeof(Character), "SetTamed");
            ReportTarget(report, typeof(Character), "CustomFixedUpdate");
            ReportTarget(report, typeof(MonsterAI), "UpdateAI");
            ReportTarget(report, typeof(BaseAI), "IsEnemy");
            ReportTarget(report, typeof(Player), "TakeInput");
            ReportTarget(report, typeof(Player), "Update");
            ReportTarget(report, typeof(Player), "FixedUpdate");
            ReportTarget(report, typeof(Container), "Interact");
            ReportTarget(report, typeof(CharacterDrop), "GenerateDropList");
            ReportTarget(report, typeof(ItemDrop), "Awake");
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                File.WriteAllText(DiagnosticReportPaths.GetPath(ReportFileName), report.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Only the directory creation and file write are inside this try. WarningOnce uses
                // a fixed key, so repeated runs that fail log the warning once.
                ModLog.WarningOnce("ExternalGameplayCompat:report-write", "[ExternalGameplayCompat] Could not write compatibility report: " + ex.Message);
            }
        }

        private static void WritePlugin(StringBuilder report, string name, string guid, bool loaded)
        {
            // For example, WritePlugin(report, "OdinHorse", "Raelaziel.OdinHorse", true) writes
            // "OdinHorseLoaded=True", "OdinHorseGuid=Raelaziel.OdinHorse" and "OdinHorseVersion="
            // followed by the looked-up version.
            report.Append(name).Append("Loaded=").AppendLine(loaded.ToString());
            report.Append(name).Append("Guid=").AppendLine(guid);
            if (loaded) report.Append(name).Append("Version=").AppendLine(Compatibility.ExternalGameplayCompatibilityService.GetVersion(guid));
        }

        private static void ReportTarget(StringBuilder report, Type type, string methodName)
        {
            List<MethodInfo> methods;
            // GetDeclaredMethods returns only the methods declared on the type itself, not
            // inherited ones. If the lookup throws, the target is skipped with no row and no log.
            try { methods = AccessTools.GetDeclaredMethods(type); }
            catch { return; }
            for (int i = 0; i < methods.Count; i++)
            {
                MethodInfo method = methods[i];
                // The name match is ordinal and ignores the signature, so every overload with this
                // name is reported under the same Type.Method label.
                if (method == null || !string.Equals(method.Name, methodName, StringComparison.Ordinal)) continue;
                HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
                // Harmony returns null patch info for a method that has never been patched.
                if (info == null) continue;
                ReportGroup(report, type.Name + "." + methodName, "Prefix", info.Prefixes);
                ReportGroup(report, type.Name + "." + methodName, "Postfix", info.Postfixes);
                ReportGroup(report, type.Name + "." + methodName, "Transpiler", info.Transpilers);
                ReportGroup(report, type.Name + "." + methodName, "Finalizer", info.Finalizers);
            }
        }

        private static void ReportGroup(StringBuilder report, string target, string kind, IEnumerable<Patch> patches)
        {
            if (patches == null) return;
            foreach (Patch patch in patches)
            {
                if (patch == null || string.IsNullOrEmpty(patch.owner)) continue;
                string known = Identify(patch.owner);
                // Rows are kept only for the four known plugins and NORLAZO's own Harmony id, compared
                // case-insensitively. Every other owner is left out.
                if (string.IsNullOrEmpty(known) && !string.Equals(patch.owner, "brivovel.beldevio.RalneZo", StringComparison.OrdinalIgnoreCase)) continue;
                // Columns follow the header. The known-plugin column reads "NORLAZO" for NORLAZO's own id.
                report.Append(target).Append('\t').Append(kind).Append('\t').Append(patch.owner).Append('\t').Append(patch.priority).Append('\t').AppendLine(string.IsNullOrEmpty(known) ? "NORLAZO" : known);
            }
        }

        /// <summary>
        /// Maps a Harmony owner id to one of the four display names and returns empty for anything
        /// else. The match ignores case, so "raelaziel.odinhorse" still returns "OdinHorse". The
        /// ids must stay in step with the GUIDs passed to WritePlugin.
        /// </summary>
        private static string Identify(string owner)
        {
            if (string.Equals(owner, "M2Valheim.SkillsReworked", StringComparison.OrdinalIgnoreCase)) return "SkillsReworked";
            if (string.Equals(owner, "Raelaziel.OdinHorse", StringComparison.OrdinalIgnoreCase)) return "OdinHorse";
            if (string.Equals(owner, "ishid4.mods.betterarchery", StringComparison.OrdinalIgnoreCase)) return "BetterArchery";
            if (string.Equals(owner, "windstride.bowanimations", StringComparison.OrdinalIgnoreCase)) return "WindstridesBowAnimations";
            return string.Empty;
        }
    }
}
