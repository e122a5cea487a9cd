/*
 * Writes a fixed technical-closure text report when full diagnostics are enabled. It contains
 * static scheduler and ownership lines, one readiness line for each of two custom world-object
 * prefabs looked up in the given scene, and a list of expected report names that includes this
 * file. Each prefab line records which parts are present, plus a single state picked by the first
 * check that fails.
 */
using System;
using System.IO;
using System.Text;
using Brivovel.Core.Configuration;
using Brivovel.Features.Farming;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class TechnicalClosureDiagnosticService
    {
        private const string FileName = "NORLAZO_TechnicalClosure.txt";

        internal static void Write(ZNetScene scene)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled) return;
            try
            {
                StringBuilder sb = new StringBuilder(4096);
                sb.AppendLine("RalneZo - Technical Closure");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine();
                sb.AppendLine("RuntimeSchedulers");
                // This is the only scheduler line computed at run time; the rest of the section is
                // fixed text.
                sb.AppendLine("PlantPollination=" + FarmingPollinationService.BuildSchedulerDiagnosticText());
                sb.AppendLine("PlantPollinationPerPlantInvokeRepeating=false");
                sb.AppendLine("ThrownWeaponPins=central scheduler via Launch.Update");
                sb.AppendLine();
                sb.AppendLine("Ownership");
                sb.AppendLine("NORLAZO=canonical real-content provider");
                sb.AppendLine("MonsterMayhem=creatures/spawns/events/bosses/taming/creature-behavior/drop-runtime owner");
                sb.AppendLine("NORLAZOLootLimiter=standalone fallback; defers when MonsterMayhem is loaded");
                sb.AppendLine("FishingProgressionOwner=BrivovelExtraSkills");
                sb.AppendLine("SpearfishingXpEmitter=NORLAZO -> Skills.SkillType.Fishing");
                sb.AppendLine();
                sb.AppendLine("CustomWorldObjects");
                AppendCustomObject(sb, scene, "RuneStone_custom_bal", "BrivovelCustomRuneStone", "RuneStone");
                AppendCustomObject(sb, scene, "Vegvisir_Custom_bal", "BrivovelCustomVegvisir", "Vegvisir");
                sb.AppendLine();
                sb.AppendLine("ExpectedManualDiagnosticSet");
                sb.AppendLine("NORLAZO_RuntimeIdentity.txt");
                sb.AppendLine("NORLAZO_BrivovelEcosystemCompatibility.txt");
                sb.AppendLine("NORLAZO_HarmonyCompatibility.txt");
                sb.AppendLine("NORLAZO_InterfaceFishingPerformance.txt");
                sb.AppendLine("NORLAZO_QoLFeatureState.tsv");
                sb.AppendLine("NORLAZO_DesignAudit_Manifest.txt");
                sb.AppendLine("NORLAZO_DesignAudit_BuildPieces.tsv");
                sb.AppendLine("NORLAZO_DesignAudit_ProductionStations.tsv");
                sb.AppendLine("NORLAZO_DesignAudit_Equipment.tsv");
                sb.AppendLine(FileName);
                DiagnosticReportPaths.EnsureDirectory();
                File.WriteAllText(DiagnosticReportPaths.GetPath(FileName), sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // GetBaseException puts the innermost cause in the log rather than any wrapping
                // exception.
                ModLog.WarningOnce("technical-closure-diagnostic-failed",
                    "[Diagnostics] Technical closure report failed: " + ex.GetBaseException().Message);
            }
        }

        private static void AppendCustomObject(StringBuilder sb, ZNetScene scene,
            string prefabId, string requiredCustomComponentName, string forbiddenVanillaComponentName)
        {
            // A null scene is handled like a missing prefab, so every flag is false and the state
            // is PENDING_ASSET.
            GameObject prefab = scene != null ? scene.GetPrefab(prefabId) : null;
            bool present = prefab != null;
            bool piece = present && prefab.GetComponent<Piece>() != null;
            bool zdo = present && prefab.GetComponent<ZNetView>() != null;
            // Passing true includes inactive children, so a collider on a disabled child still
            // counts.
            bool collider = present && prefab.GetComponentsInChildren<Collider>(true).Length != 0;
            bool custom = present && HasComponentByName(prefab, requiredCustomComponentName);
            bool vanilla = present && HasComponentByName(prefab, forbiddenVanillaComponentName);
            string state;
            // The checks run in priority order and only the first problem is reported. A prefab
            // missing both a collider and the custom component shows
            // BLOCKER_REQUIRED_COMPONENT_OR_COLLIDER. A forbidden vanilla component is reported
            // only once every other check passes.
            if (!present) state = "PENDING_ASSET";
            else if (!piece || !zdo || !collider) state = "BLOCKER_REQUIRED_COMPONENT_OR_COLLIDER";
            else if (!custom) state = "BLOCKER_CUSTOM_COMPONENT_MISSING";
            else if (vanilla) state = "BLOCKER_VANILLA_COMPONENT_PRESENT";
            else state = "READY";
            sb.Append(prefabId).Append('=')
                .Append("Loaded:").Append(present)
                .Append("; Piece:").Append(piece)
                .Append("; ZNetView:").Append(zdo)
                .Append("; Collider:").Append(collider)
                .Append("; Custom:").Append(custom)
                .Append("; ForbiddenVanilla:").Append(vanilla)
                .Append("; State:").AppendLine(state);
        }

        /// <summary>
        /// Compares the simple type name, without namespace, against components on the root object
        /// only. Any class with that name matches, and children are not searched.
        /// </summary>
        private static bool HasComponentByName(GameObject prefab, string typeName)
        {
            Component[] components = prefab.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                // Null entries in the component array are skipped before their type is read.
                if (component != null && string.Equals(component.GetType().Name, typeName, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }
    }
}
