/*
 * Holds the ObjectDB and ZNetScene references that the two Notify methods accept, and runs the
 * report services in a fixed order only when RunManual is called. Reset clears both references and
 * also resets the caches of three other services. RunManual first checks the full-diagnostics
 * switch and whether both cached objects still have their lists. It then always writes a
 * lightweight set of reports. When extended diagnostics are enabled, it also runs the content,
 * reference, compatibility, design and progression services, which receive the cached objects.
 * Only the content diagnostic can make the returned result false.
 */
using Brivovel.Core.Configuration;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Explicit local-diagnostics lifecycle. Content diagnostics only run on manual request once
    /// ObjectDB and ZNetScene have valid references.
    /// </summary>
    internal static class DiagnosticsCoordinator
    {
        /// <summary>
        /// Each field stays null until its Notify method sees populated lists, and is cleared only
        /// by Reset.
        /// </summary>
        private static ObjectDB _readyDb;
        private static ZNetScene _readyScene;

        internal static void Reset()
        {
            _readyDb = null;
            _readyScene = null;
            ContentDiagnosticService.Reset();
            Brivovel.Features.Interface.InterfacePerformanceCache.Reset();
            Brivovel.Features.FishingThrowing.FishingFeatureService.Reset();
        }

        internal static void NotifySceneReady(ZNetScene scene)
        {
            // A scene without a prefab list is ignored rather than cached, so an earlier valid
            // scene stays in place.
            if (scene == null || scene.m_prefabs == null) return;
            _readyScene = scene;
        }

        internal static void NotifyObjectDbReady(ObjectDB db)
        {
            // Both the item list and the recipe list must exist, because the content and cooking
            // audits read them.
            if (db == null || db.m_items == null || db.m_recipes == null) return;
            _readyDb = db;
        }

        /// <summary>
        /// Returns false without writing anything when full diagnostics are off or the references
        /// are not ready. A lightweight run always returns true.
        /// </summary>
        internal static bool RunManual(string source)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled)
                return false;

            // IsReady checks the lists again, not only the references, so a cached object whose
            // lists were later cleared blocks the run.
            if (!IsReady())
            {
                // A null source is logged as "Manual".
                ModLog.Warning("[NORLAZO Diagnostics] " + (source ?? "Manual") +
                               " requested before ObjectDB and ZNetScene were ready; diagnostic was not run.");
                return false;
            }

            RuntimeBuildIdentity.WriteDiagnosticStamp();
            Runtime.MissingItemFallbackRegistry.FlushSummary();
            QualityOfLifeFeatureDiagnosticService.Write();
            DeepNorthVegetationAuditService.Write();
            LocationPlacementRiskDiagnosticService.Write();
            ParticleShapeAuditService.Write();
            InterfacePerformanceDiagnosticService.Write();
            RuntimePerformanceSnapshotService.Write("norlazo_diag");
            TechnicalClosureDiagnosticService.Write(_readyScene);
            // Starts as true, so a lightweight run passes. Only ContentDiagnosticService.Run can
            // change it, and the results of the later audits are not part of it.
            bool passed = true;
            if (UnboundConfig.ExtendedDiagnosticsEnabled)
            {
                passed = ContentDiagnosticService.Run(_readyDb, _readyScene, true);
                MissingReferenceAuditService.RunAudit(_readyScene, true);
                ProjectileAttackDiagnosticService.Write(_readyDb, _readyScene);
                WorldFindRegistrationDiagnosticService.Write(_readyScene);
                AzumattCompatibilityDiagnosticService.Write();
                BrivovelEcosystemCompatibilityDiagnosticService.Write();
                ExternalGameplayCompatibilityDiagnosticService.Write();
                RiverheimCompatibilityDiagnosticService.Write();
                QuarryStrikeDiagnosticService.Write();
                CookingContentDiagnosticService.Write(_readyDb);
                DesignAuditExportService.Write(_readyDb, _readyScene);
                RuntimeProgressionReport.Write(_readyDb, _readyScene);
                AlchemyGenerationDiagnosticService.Write(_readyDb);

                // The location dump and the alt-biome log are skipped without any message when no
                // ZoneSystem instance exists.
                ZoneSystem locations = ZoneSystem.instance;
                if (locations != null)
                {
                    Brivovel.Locations.LocationDebugDumpService.Dump(locations);
                    Compatibility.AltBiomeCompat.LogAvailableAltBiomes(locations, locations.m_vegetation, locations.m_locations);
                }
            }
            // The log says "extended" or "lightweight" from the same switch that chose which
            // services ran, and it names the report folder.
            ModLog.Info("[NORLAZO Diagnostics] Complete (" +
                        (UnboundConfig.ExtendedDiagnosticsEnabled ? "extended" : "lightweight") +
                        "). Reports: " + DiagnosticReportPaths.DirectoryPath);
            return passed;
        }

        private static bool IsReady()
        {
            return _readyDb != null && _readyDb.m_items != null && _readyDb.m_recipes != null &&
                   _readyScene != null && _readyScene.m_prefabs != null;
        }
    }
}
