/*
 * Writes a one-shot text snapshot of runtime counters to a fixed report file, but only when full
 * diagnostics are enabled in config. The snapshot covers managed heap and GC counts, frame timing,
 * zone record counts, readiness flags, per-feature summaries and asset registry counts. The
 * one-argument Write discards the path, and the two-argument form returns it through an out
 * parameter. Both return false when diagnostics are off or when any step throws; a throw is logged
 * once and never propagates. IsValheimProfilerLoaded scans the BepInEx plugin list by substring.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Bootstrap;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Features;
using Brivovel.Features.Building;
using Brivovel.Features.Combat;
using Brivovel.Features.Farming;
using Brivovel.Features.Interface;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class RuntimePerformanceSnapshotService
    {
        private const string ReportName = "NORLAZO_PerformanceSnapshot.txt";

        internal static bool Write(string source)
        {
            string ignored;
            return Write(source, out ignored);
        }

        /// <summary>
        /// path starts empty but is assigned before the snapshot is built. After a failure it can
        /// therefore hold the target path while the method returns false, so callers should trust
        /// the return value.
        /// </summary>
        internal static bool Write(string source, out string path)
        {
            path = string.Empty;
            // Returns before touching the file system, so any snapshot from an earlier call stays
            // as it was.
            if (!UnboundConfig.FullDiagnosticsEnabled) return false;
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                path = DiagnosticReportPaths.GetPath(ReportName);
                var sb = new StringBuilder(4096);
                sb.AppendLine("RALNEZO - PERFORMANCE SNAPSHOT");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                // A null source is recorded as "manual".
                sb.AppendLine("Source=" + (source ?? "manual"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine();
                sb.AppendLine("Runtime");
                // Passing false skips a forced collection, so the figure is approximate and taking
                // it does not change the GC counts below.
                sb.AppendLine("ManagedHeapBytesApprox=" + GC.GetTotalMemory(false));
                sb.AppendLine("GCCollectionsGen0=" + GC.CollectionCount(0));
                sb.AppendLine("GCCollectionsGen1=" + GC.CollectionCount(1));
                sb.AppendLine("GCCollectionsGen2=" + GC.CollectionCount(2));
                sb.AppendLine("FrameCount=" + Time.frameCount);
                // smoothDeltaTime is in seconds, so 0.0166667 becomes "16.667". Invariant culture
                // keeps the decimal point a dot whatever the system locale.
                sb.AppendLine("SmoothFrameMs=" + (Time.smoothDeltaTime * 1000f).ToString("0.###", CultureInfo.InvariantCulture));
                sb.AppendLine("NOTE: Managed heap is not native Unity object/texture/mesh memory. Use ValheimProfiler for allocations and repeated samples.");

                ZoneSystem zones = ZoneSystem.instance;
                // Before a world is loaded the instance is null. Both record lines are then left
                // out, while ZoneSystemReady below still writes False.
                if (zones != null)
                {
                    sb.AppendLine("ZoneLocationRecords=" + (zones.m_locations != null ? zones.m_locations.Count : 0));
                    sb.AppendLine("ZoneVegetationRecords=" + (zones.m_vegetation != null ? zones.m_vegetation.Count : 0));
                }
                sb.AppendLine("ObjectDBReady=" + Launch.IsObjectDBValid());
                sb.AppendLine("ZNetSceneReady=" + (ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null));
                sb.AppendLine("ZoneSystemReady=" + (ZoneSystem.instance != null));
                sb.AppendLine("ValheimProfilerDetected=" + IsValheimProfilerLoaded());
                sb.AppendLine("PathOfValheimanDetected=" + Brivovel.Core.Compatibility.PathOfValheimanCompatibility.IsPresent());
                sb.AppendLine("PathOfValheimanOwnership=" + Brivovel.Core.Compatibility.PathOfValheimanCompatibility.Describe());
                sb.AppendLine(HarmonyPatchHealthService.GetDiagnosticSummary());
                sb.AppendLine("TooltipOwner=" + Brivovel.Core.Compatibility.TooltipCompatibility.DescribePresentationOwner());
                sb.AppendLine("ShareSleep=" + ShareSleepService.GetDiagnosticSummary());
                sb.AppendLine("DoubleBed=" + DoubleBedService.GetDiagnosticSummary());
                sb.AppendLine("ArmorStandSwap=" + ArmorStandSwapService.GetDiagnosticSummary());
                sb.AppendLine("CombatTerrain=" + CombatTerrainCorrectionService.GetDiagnosticSummary());
                sb.AppendLine("CombatFlow_BlockedLateTriggers=" + CombatFlowService.BlockedLateTriggerCount);
                sb.AppendLine("Combat_CloseContactAdjustedSwings=" + GeneralCombatService.CloseContactAdjustedSwings);
                sb.AppendLine("KeepLoaded_DreichProvider=" + Brivovel.Core.Compatibility.ExternalGameplayCompatibilityService.DreichKeepLoadedLoaded);
                sb.AppendLine("LinkedStations_DreichProvider=" + Brivovel.Core.Compatibility.ExternalGameplayCompatibilityService.DreichLinkedStationsLoaded);
                sb.AppendLine("LinkedStations=" + LinkedCraftingStationsService.GetDiagnosticSummary());
                sb.AppendLine(ShaderReplacment.GetRuntimePerformanceSummary());
                sb.AppendLine();
                sb.AppendLine("NORLAZOAssets");
                sb.AppendLine("Items=" + AssetRegistry.Items.Count);
                sb.AppendLine("BuildPieces=" + AssetRegistry.BuildPieces.Count);
                sb.AppendLine("Plants=" + AssetRegistry.Plants.Count);
                sb.AppendLine("Vegetation=" + AssetRegistry.Vegetation.Count);
                sb.AppendLine("Locations=" + AssetRegistry.Locations.Count);
                // Loaded and generated status effects are reported as one combined total.
                sb.AppendLine("Statuses=" + (AssetRegistry.LoadedStatusEffects.Count + AssetRegistry.GeneratedStatusEffects.Count));
                sb.AppendLine();
                sb.AppendLine("Interface");
                // Appended as returned, without an added line break; the following AppendLine
                // closes the section.
                sb.Append(InterfacePerformanceCache.BuildDiagnosticText());
                sb.AppendLine();
                sb.AppendLine("Farming");
                sb.AppendLine(FarmingPollinationService.BuildSchedulerDiagnosticText());

                // Overwrites any earlier snapshot, using UTF-8 without a byte-order mark.
                File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                // GetBaseException logs the innermost cause rather than a wrapping exception's
                // message.
                ModLog.WarningOnce("norlazo-performance-snapshot-failed", "[Diagnostics] NORLAZO performance snapshot failed: " + ex.GetBaseException().Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true when a plugin GUID contains "ValheimProfiler", or its display name contains
        /// it with or without a space, ignoring case. Entries without metadata are skipped, and a
        /// null plugin table returns false.
        /// </summary>
        private static bool IsValheimProfilerLoaded()
        {
            if (Chainloader.PluginInfos == null) return false;
            foreach (KeyValuePair<string, BepInEx.PluginInfo> pair in Chainloader.PluginInfos)
            {
                if (pair.Value == null || pair.Value.Metadata == null) continue;
                string guid = pair.Key ?? string.Empty;
                string name = pair.Value.Metadata.Name ?? string.Empty;
                if (guid.IndexOf("ValheimProfiler", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    name.IndexOf("ValheimProfiler", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    name.IndexOf("Valheim Profiler", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }
    }
}
