/*
 * Coordinates when the mod's content is registered into a ZNetScene, applied to its prefabs,
 * reconciled after ObjectDB setup, and torn down again. Two scene references record which scene
 * instance has been registered and which has been initialized, so a repeated call for the same
 * instance returns early while a new instance is processed again. The ObjectDB paths redo
 * scene-side registration only when the active scene is the one already initialized. Teardown runs
 * many service resets through one wrapper, so a failing service is logged and the remaining resets
 * still run.
 */
using System;
using System.Diagnostics;
using Brivovel.Alchemy;
using Brivovel.Building;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using Brivovel.Crafting;
using Brivovel.Equipment;
using Brivovel.Features;
using Brivovel.Features.Building;
using Brivovel.Features.Combat;
using Brivovel.Features.Farming;
using Brivovel.Features.FishingThrowing;
using Brivovel.Features.Interface;
using Brivovel.Features.Interface.Hover;
using Brivovel.Features.Movement;
using Brivovel.Features.QualityOfLife;
using Brivovel.Features.Traps;
using Brivovel.Misc;
using Brivovel.NPC;
using Brivovel.NPC.DailyOffers;
using Brivovel.Status;
using Brivovel.Vegetation;
using Brivovel.Weather;
using UnityEngine;

namespace Brivovel.Core.Lifecycle
{
    // Central scene/ObjectDB ordering for Brivovel. Keeping these phases here prevents autonomous
    // patches from rebuilding registries or replaying content in private orders.
    internal static class LifecycleCoordinator
    {
        /// <summary>
        /// Scene instance whose prefabs were last registered. It is compared by reference, so a
        /// fresh ZNetScene is registered again even if the old one had the same contents.
        /// ResetRuntimeState clears it.
        /// </summary>
        private static ZNetScene _registeredScene;
        /// <summary>
        /// Scene instance that last finished InitializeSceneContent. The ObjectDB methods also
        /// check it to decide whether scene prefabs must be re-registered and the index rebuilt.
        /// </summary>
        private static ZNetScene _initializedScene;

        /// <summary>
        /// Start-up only clears the scene markers and the global registries. No scene or ObjectDB
        /// work happens until the specific entry points below are called.
        /// </summary>
        internal static void Initialize()
        {
            // Called without the ResetStep wrapper, so an exception from any registry reset
            // propagates to the caller here.
            ResetRuntimeState();
        }

        /// <summary>
        /// Full teardown. ResetRuntimeState runs first and clears both scene markers, so the next
        /// scene is registered and initialized from scratch. It also covers content builders such
        /// as ObjectDbContentService, the generated food prefabs and vegetation, which
        /// ResetWorldSession leaves alone.
        /// </summary>
        internal static void Reset()
        {
            ResetStep("ResetRuntimeState", ResetRuntimeState);
            ResetStep("ObjectDbContentService.Reset", ObjectDbContentService.Reset);
            ResetStep("GeneratedFoodPrefabBuilder.Reset", GeneratedFoodPrefabBuilder.Reset);
            ResetStep("VegetationBuilder.Reset", VegetationBuilder.Reset);
            ResetStep("EquipmentSceneService.Reset", EquipmentSceneService.Reset);
            ResetStep("PickaxeFixService.Reset", PickaxeFixService.Reset);
            ResetStep("QuarryStrikeService.Reset", QuarryStrikeService.Reset);
            ResetStep("DoubleBed session", DoubleBedService.ResetSession);
            ResetStep("Local player frame dispatcher", LocalPlayerFrameDispatcher.Reset);
            ResetStep("Equipment transaction scope", HumanoidPatches.Reset);
            ResetStep("Grave recovery", Brivovel.Features.Survival.GraveRecoveryService.Reset);
            ResetStep("Hildir temporary item values", HildirChestSaleService.Restore);
            ResetStep("Daily trader session", DailyTraderRuntime.ResetSession);
            ResetStep("Thrown weapon session", ThrownWeaponRecovery.Reset);
            ResetStep("Item drop scope", NorlazoMicDropRuntime.Reset);
            ResetStep("Launch frame faults", Launch.ResetFrameFaults);
            ResetStep("ArmorRuntimeService.Reset", ArmorRuntimeService.Reset);
            ResetStep("RingRuntimeService.Reset", RingRuntimeService.Reset);
            ResetStep("PlayerStatusRuntimeService.Reset", PlayerStatusRuntimeService.Reset);
            ResetStep("BiomeExposureService.Reset", BiomeExposureService.Reset);
            ResetStep("CombatReactiveEffectService.Reset", CombatReactiveEffectService.Reset);
            ResetStep("WetColdRuntimeService.Reset", WetColdRuntimeService.Reset);
            ResetStep("InterfaceQoLService.Reset", InterfaceQoLService.Reset);
            ResetStep("MapPinService.Reset", MapPinService.Reset);
            ResetStep("StationHoverService.Reset", StationHoverService.Reset);
            ResetStep("FarmingUtilityService.Reset", FarmingUtilityService.Reset);
            ResetStep("Featherfall session", FeatherfallService.Reset);
            ResetStep("TraversalService.Reset", TraversalService.Reset);
            ResetStep("EitrTraversalService.ResetSession", EitrTraversalService.ResetSession);
            ResetStep("AlchemyKnowledgeStore.ResetCache", AlchemyKnowledgeStore.ResetCache);
            // A lambda is needed because CombatFlowService.Reset takes an argument and ResetStep
            // accepts only a parameterless Action.
            ResetStep("CombatFlowService.Reset", () => CombatFlowService.Reset(true));
            ResetStep("CombatComboService.Reset", CombatComboService.Reset);
            ResetStep("CombatQoLService.Reset", CombatQoLService.Reset);
            ResetStep("Shield bash", ShieldBashService.Reset);
            ResetStep("Terrain combat scope", CombatTerrainCorrectionService.ResetSession);
            ResetStep("PathsideAssistanceService.Reset", Features.Terrain.PathsideAssistanceService.Reset);
            ResetStep("MixedTerrainPaintBehaviour.ResetDiagnostics", global::Brivovel.Features.Terrain.MixedTerrainPaintBehaviour.ResetDiagnostics);
            ResetStep("Brivovel.Features.Building.LinkedCraftingStationsService.Reset", Brivovel.Features.Building.LinkedCraftingStationsService.Reset);
            ResetStep("AreaRepairService.Reset", AreaRepairService.Reset);
            ResetStep("FrontierRestorationService.Reset", FrontierRestorationService.Reset);
            ResetStep("LogoutStatusPersistenceService.Reset", Brivovel.Features.Survival.LogoutStatusPersistenceService.Reset);
            ResetStep("HudLayoutEditorService.Reset", Brivovel.Features.Interface.HudLayoutEditorService.Reset);
            ResetStep("UnlockNotificationService.Reset", Brivovel.Features.Interface.UnlockNotificationService.Reset);
            ResetStep("LiquidStateRecoveryService.Reset", LiquidStateRecoveryService.Reset);
            ResetStep("NorlazoTeleportStatusRefreshPatch.Reset", NorlazoTeleportStatusRefreshPatch.Reset);
            ResetStep("NorlazoBlueMushroomCultivation.Reset", NorlazoBlueMushroomCultivation.Reset);
            ResetStep("NorlazoFishCutter.Reset", NorlazoFishCutter.Reset);
            ResetStep("NorlazoSneakCollisionRuntime.Reset", NorlazoSneakCollisionRuntime.Reset);
            ResetStep("NextHoeRadiusRuntime.Reset", NextHoeRadiusRuntime.Reset);
            ResetStep("NorlazoYggdrasilBranchService.Reset", NorlazoYggdrasilBranchService.Reset);
            ResetStep("NextInventoryQolRuntime.ResetAll", NextInventoryQolRuntime.ResetAll);
            ResetStep("NorlazoChestQol.Reset", NorlazoChestQol.Reset);
            ResetStep("QuickChestStoreRuntime.Reset", QuickChestStoreRuntime.Reset);
            ResetStep("HearthstoneService.ResetSession", HearthstoneService.ResetSession);
            ResetStep("NorlazoAdminProtection.Reset", NorlazoAdminProtection.Reset);
            ResetStep("NorlazoAdvancedQol.Reset", NorlazoAdvancedQol.Reset);
            ResetStep("NextMapCoordinateOverlay.Reset", NextMapCoordinateOverlay.Reset);
            ResetStep("NextHammerHealthRuntime.Reset", NextHammerHealthRuntime.Reset);
            ResetStep("NextMovableInventoryWindows.Reset", NextMovableInventoryWindows.Reset);
            ResetStep("ProjectileCollisionService.Reset", ProjectileCollisionService.Reset);
            ResetStep("SmokeRuntimeService.Reset", SmokeRuntimeService.Reset);
            ResetStep("DoorInteractionService.Reset", DoorInteractionService.Reset);
            ResetStep("LocationNameRuntimeService.Reset", Brivovel.Locations.LocationNameRuntimeService.Reset);
            ResetStep("WorldGenRuntimeService.Reset", Brivovel.Locations.WorldGenRuntimeService.Reset);
            ResetStep("Weather pending work", WeatherPatches.ResetSession);
            ResetStep("DeepNorthEnvironmentService.Reset", DeepNorthEnvironmentService.Reset);
            ResetStep("HotSpringRestService.Reset", Features.DeepNorth.HotSpringRestService.Reset);
            ResetStep("LocationCoverageAuditService.Reset", Brivovel.Locations.LocationCoverageAuditService.Reset);
            ResetStep("CircleProjectorDiagnosticsService.Reset", Diagnostics.CircleProjectorDiagnosticsService.Reset);
            ResetStep("FejdStartupMaterialFixService.Reset", Diagnostics.FejdStartupMaterialFixService.Reset);
            ResetStep("TranslationRuntimeService.Reset", TranslationRuntimeService.Reset);
            ResetStep("AlchemyLabService.Reset", AlchemyLabService.Reset);
            ResetStep("Brivovel.Fletcher.FletcherUiController.Reset", Fletcher.FletcherUiController.Reset);
            ResetStep("AlchemyConsumableCooldownService.Reset", AlchemyConsumableCooldownService.Reset);
            ResetStep("AlchemyIconDeveloperTool.Reset", AlchemyIconDeveloperTool.Reset);
            ResetStep("UpgradeStationCraftingService.Reset", UpgradeStationCraftingService.Reset);
            // The lambda defers reading Launch.conversionEdits until the step runs inside
            // ResetStep's try block. A null there is then logged as a failed step instead of
            // throwing while Reset builds its arguments.
            ResetStep("Launch.conversionEdits.ResetRuntimeState", () => Launch.conversionEdits.ResetRuntimeState());
            ResetStep("ZenWorldSettingsCompatibility.Reset", Brivovel.Core.Compatibility.ZenWorldSettingsCompatibility.Reset);
            ResetStep("ZenCombatCompatibility.Reset", Brivovel.Core.Compatibility.ZenCombatCompatibility.Reset);
            ResetStep("TooltipCompatibility.Reset", Brivovel.Core.Compatibility.TooltipCompatibility.Reset);
            ResetStep("EpicLootCompatibilityService.Reset", Brivovel.Core.Compatibility.EpicLootCompatibilityService.Reset);
        }

        /// <summary>
        /// Runs one reset delegate and swallows any exception. The warning key is "norlazo-reset:"
        /// plus the step name, so steps that share a name share one key. For example, "Weather
        /// pending work" and "Hildir temporary item values" appear in both Reset and
        /// ResetWorldSession.
        /// </summary>
        private static void ResetStep(string name, Action reset)
        {
            try { reset(); }
            catch (Exception ex)
            {
                // The full exception text goes into the message so the failing service's stack
                // trace is kept.
                ModLog.WarningOnce("norlazo-reset:" + name, "Lifecycle reset failed for " + name + ": " + ex);
            }
        }

        /// <summary>
        /// Narrower teardown for ending a world session. It does not call ResetRuntimeState, so
        /// both scene markers and the global registries survive. Some services appear only here,
        /// such as share-sleep, crafting overflow, belt, armor harmony, forge preview and the
        /// interface caches. Others reset under a different method than in Reset:
        /// UpgradeStationCraftingService uses ResetSession here and Reset there.
        /// </summary>
        internal static void ResetWorldSession()
        {
            ResetStep("Weather pending work", WeatherPatches.ResetSession);
            ResetStep("ShareSleep session", ShareSleepService.Reset);
            ResetStep("DoubleBed interaction", DoubleBedService.ResetSession);
            ResetStep("Crafting overflow session", CraftingOverflowDeliveryService.ResetSession);
            ResetStep("Dverger damage credit session", DvergerBetrayal.ResetSession);
            ResetStep("Hildir temporary item values", HildirChestSaleService.Restore);
            ResetStep("Hot springs session", Features.DeepNorth.HotSpringRestService.Reset);
            ResetStep("Plant spacing scratch", Features.Farming.FarmingPresentationService.Reset);
            // The status runtime's Reset runs before its shutdown postfix, which this method
            // invokes directly rather than through the patched game call.
            ResetStep("Survival session", PlayerStatusRuntimeService.Reset);
            // The patch postfix is passed as a parameterless Action, so it must take no arguments.
            ResetStep("Survival shutdown", PlayerStatusRuntimeService.Game_Shutdown_StatusRuntime_Patch.Postfix);
            ResetStep("Local player frame dispatcher", LocalPlayerFrameDispatcher.Reset);
            ResetStep("Equipment transaction scope", HumanoidPatches.Reset);
            ResetStep("Grave recovery session", Features.Survival.GraveRecoveryService.Reset);
            ResetStep("Resistance session", ArmorRuntimeService.Reset);
            ResetStep("Belt session", BeltRuntimeService.Reset);
            ResetStep("Armor harmony session", ArmorHarmonyService.Reset);
            ResetStep("Map pins session", MapPinService.Reset);
            ResetStep("Station hover session", StationHoverService.Reset);
            ResetStep("Alchemy lab session", AlchemyLabService.Reset);
            ResetStep("Fletcher session", Fletcher.FletcherUiController.Reset);
            ResetStep("Forge preview session", ForgePreviewUiService.Detach);
            ResetStep("Forge crafting session", UpgradeStationCraftingService.ResetSession);
            ResetStep("Inventory interface caches", InterfacePerformanceCache.Reset);
            ResetStep("Item quality presentation", Patches.Features.ItemQualityIconPresenter.Reset);
            ResetStep("Interface notification state", InterfaceQoLService.Reset);
            ResetStep("Unlock notification session", UnlockNotificationService.Reset);
            ResetStep("Inventory HUD session", InventoryStatusHudService.Reset);
            ResetStep("Alchemy cooldown session", AlchemyConsumableCooldownService.Reset);
            ResetStep("Fish cutter session", NorlazoFishCutter.Reset);
            ResetStep("Sneak session", NorlazoSneakCollisionRuntime.Reset);
            ResetStep("Teleport refresh session", NorlazoTeleportStatusRefreshPatch.Reset);
            ResetStep("Yggdrasil session", NorlazoYggdrasilBranchService.Reset);
            ResetStep("Chest session", NorlazoChestQol.Reset);
            ResetStep("QuickStore session", QuickChestStoreRuntime.Reset);
            ResetStep("Hearthstone session", HearthstoneService.ResetSession);
            ResetStep("Admin session", NorlazoAdminProtection.Reset);
            ResetStep("Advanced QoL session", NorlazoAdvancedQol.Reset);
            ResetStep("Map coordinate session", NextMapCoordinateOverlay.Reset);
            ResetStep("Hoe session", NextHoeRadiusRuntime.Reset);
            ResetStep("Inventory QoL session", NextInventoryQolRuntime.ResetAll);
            ResetStep("Inventory window session", NextMovableInventoryWindows.Reset);
            ResetStep("Hammer HUD session", NextHammerHealthRuntime.Reset);
            ResetStep("Item drop scope", NorlazoMicDropRuntime.Reset);
            ResetStep("Ring session", RingRuntimeService.Reset);
            ResetStep("Wet and cold template cache", WetColdRuntimeService.Reset);
            ResetStep("Combat reactive session", CombatReactiveEffectService.Reset);
            ResetStep("Featherfall session", FeatherfallService.Reset);
            ResetStep("Traversal session", TraversalService.Reset);
            ResetStep("Eitr traversal session", EitrTraversalService.ResetSession);
            ResetStep("Combat equipment session", EquipmentTransitionCoordinator.Reset);
            ResetStep("Combat flow session", () => CombatFlowService.Reset(true));
            ResetStep("Combat combo session", CombatComboService.Reset);
            ResetStep("Combat utility session", CombatQoLService.Reset);
            ResetStep("Shield bash session", ShieldBashService.Reset);
            ResetStep("Terrain combat scope session", CombatTerrainCorrectionService.ResetSession);
            ResetStep("Farming session", FarmingUtilityService.Reset);
            ResetStep("Linked stations session", LinkedCraftingStationsService.Reset);
            ResetStep("Door session", DoorInteractionService.Reset);
            ResetStep("Location naming session", Brivovel.Locations.LocationNameRuntimeService.Reset);
            ResetStep("World generation scratch", Brivovel.Locations.WorldGenRuntimeService.Reset);
            ResetStep("Logout status session", Features.Survival.LogoutStatusPersistenceService.Reset);
            ResetStep("Thrown weapon session", ThrownWeaponRecovery.Reset);
            ResetStep("HUD editor session", Features.Interface.HudLayoutEditorService.Reset);
            ResetStep("Launch frame faults", Launch.ResetFrameFaults);
        }

        /// <summary>
        /// Clears both scene markers, then the shared registries and compatibility state. The calls
        /// are not wrapped individually, so one throwing reset stops the calls after it. Inside
        /// Reset the whole method is a single step.
        /// </summary>
        private static void ResetRuntimeState()
        {
            // The markers are cleared first, so a later registry reset that throws still leaves
            // the next scene to be registered and initialized in full.
            _registeredScene = null;
            _initializedScene = null;
            RuntimeRegistry.Reset();
            MissingItemFallbackRegistry.Reset();
            BrivovelModRegistry.Reset();
            ExternalFeatureCompatibilityService.Reset();
            ExternalGameplayCompatibilityService.Reset();
            RiverheimCompatibilityService.Reset();
            AzumattCompatibilityService.Reset();
            DiagnosticsCoordinator.Reset();
            MissingReferenceAuditService.Reset();
            AudioPrefabService.Reset();
        }

        /// <summary>
        /// Adds the mod's prefabs to the scene's network prefab list through one
        /// PrefabRegistrationService session. Items, generated meals, asset-registry groups and
        /// equipment or pathside runtime prefabs each go under a group label. The prefab index is
        /// rebuilt both before and after registration.
        /// </summary>
        internal static void RegisterSceneContent(ZNetScene scene)
        {
            // A null scene or a null prefab list does nothing. Calling again with the same
            // instance is also a no-op, while a different instance is processed in full.
            if (scene == null || scene.m_prefabs == null || ReferenceEquals(_registeredScene, scene)) return;
            ModLog.Info("[World] Registering network prefabs...");
            Stopwatch sw = StartupProfiler.Start();
            // The index is built from the scene's current list before any registration, so any
            // lookup made during the registrations below sees the scene as it stands.
            RuntimeRegistry.Prefabs.Rebuild(scene.m_prefabs);
            PrefabRegistrationService.Session runtimeSession = PrefabRegistrationService.Begin(scene);
            // The tentacle prefab comes from the factory for this scene. If it is null, Single
            // turns it into an empty range and nothing is registered for that label.
            GameObject tentacle = TentaclePrefabFactory.GetOrCreate(scene);
            runtimeSession.RegisterRange(Single(tentacle), "NORLAZO.Runtime.Tentacle");
            HearthstoneService.RegisterScene(runtimeSession);
            NorlazoHeadWeakSpots.BeginScene();

            // Every item prefab loaded by ObjectDbContentService is registered here, not just a
            // fixed list.
            runtimeSession.RegisterRange(
                ObjectDbContentService.CollectAllLoadedItemPrefabs(), "NORLAZO.Items");
            PerfectMealService.RegisterGeneratedPrefabsInScene(runtimeSession);
            runtimeSession.RegisterRange(AssetRegistry.BuildPieces, "NORLAZO.BuildPieces");
            runtimeSession.RegisterRange(AssetRegistry.Plants, "NORLAZO.Plants");
            runtimeSession.RegisterRange(AssetRegistry.Other, "NORLAZO.Other");
            runtimeSession.RegisterRange(AssetRegistry.Locations, "NORLAZO.Locations");
            runtimeSession.RegisterRange(AssetRegistry.Rooms, "NORLAZO.Rooms");
            runtimeSession.RegisterRange(AssetRegistry.Vegetation, "NORLAZO.Vegetation");
            runtimeSession.RegisterRange(AssetRegistry.Clutter, "NORLAZO.Clutter");
            EquipmentSceneService.RegisterRuntimePrefabs(scene, runtimeSession);
            Features.Terrain.PathsideAssistanceService.RegisterRuntimePrefabs(scene, runtimeSession);
            // The fletcher prefabs are registered with false here. InitializeSceneContent and the
            // ObjectDB paths repeat the call with true.
            Fletcher.FletcherPrefabService.RegisterScene(scene, false);

            // Null entries are stripped before the second rebuild, so the final index covers every
            // newly registered prefab and has no null slots.
            scene.m_prefabs.RemoveAll(x => x == null);
            RuntimeRegistry.Prefabs.Rebuild(scene.m_prefabs);
            // Farming and bee-pollination preparation runs on the cleaned, fully registered list.
            FarmingUtilityService.PrepareScenePrefabs(scene.m_prefabs);
            BeePollinationVisualService.PrepareScenePrefabs(scene.m_prefabs);
            // The marker is set only after all steps succeed. If a step throws, the marker stays
            // unset and the next call for this scene retries the whole registration.
            _registeredScene = scene;
            StartupProfiler.Log("ZNetScene RegisterSceneContent", sw);
        }

        /// <summary>
        /// Applies the mod's edits to every prefab in the scene. Scene-wide preparation runs first,
        /// then one pass over the prefab list applying each edit service to each prefab, then
        /// finalizers and reconciliation that need the whole pass done. Most groups are gated by
        /// FeatureGate, so a disabled feature skips its prepare, per-prefab and finalize steps
        /// together.
        /// </summary>
        internal static void InitializeSceneContent(ZNetScene scene)
        {
            if (scene == null || scene.m_prefabs == null) return;
            // This guard is separate from the registration marker. Initialization runs once per
            // scene instance whether or not RegisterSceneContent has run for it.
            if (ReferenceEquals(_initializedScene, scene)) return;

            ModLog.Info("[World] Applying world content and gameplay changes...");
            Stopwatch sw = StartupProfiler.Start();

            // Generated alchemy and fletcher prefabs are registered again with true. The index is
            // then rebuilt so the per-prefab pass below sees them.
            AlchemyGeneratedPrefabFactory.EnsureSceneRegistration(scene, true);
            Fletcher.FletcherPrefabService.RegisterScene(scene, true);
            RuntimeRegistry.Prefabs.Rebuild(scene.m_prefabs);

            UpgradeStationCraftingService.PrepareScene(scene);
            Features.Terrain.PathsideAssistanceService.ApplyObjectDb(ObjectDB.instance);
            MagicaClothCompatibilityService.Prepare(scene);

            if (FeatureGate.Enabled(RuntimeFeature.FishingThrowing)) FishingThrowingContent.PrepareScene(scene);
            // The hoe is reconciled whether or not any feature gate is on. A missing "Hoe" prefab
            // passes whatever GetPrefab returns for an unknown name.
            NorlazoTerrainRestore.ReconcileTool(scene.GetPrefab("Hoe"));

            if (FeatureGate.Enabled(RuntimeFeature.Building))
            {
                BuildPieceTableService.SetupBuildPiecesScene(scene, AssetRegistry.BuildPieces);
                Launch.buildPieceBuilder.Prepare(scene);
                Launch.craftingStationEdits.Prepare(RuntimeRegistry.Prefabs);
            }
            if (FeatureGate.Enabled(RuntimeFeature.World)) BuildPieceTableService.SetupPlantPiecesScene(scene, AssetRegistry.Plants);

            if (FeatureGate.Enabled(RuntimeFeature.Production))
            {
                BrivovelConverterInstaller.SetBrivovelConverter(scene);
                Launch.conversionEdits.Prepare(scene.m_prefabs);
            }

            if (FeatureGate.Enabled(RuntimeFeature.Loot)) Launch.vegetationDropFix.Prepare(scene.m_prefabs);

            if (FeatureGate.Enabled(RuntimeFeature.Equipment))
            {
                EquipmentItemPipeline.DiscoverLate(scene);
                AccessoryItemService.ReconcileSceneItemTypes(scene);
                AccessoryItemService.ReconcileFinalItemTypes(ObjectDB.instance);
            }

            // The vendor and treasure-chest builders are always prepared, but their per-prefab
            // steps below run only under the World and Loot gates.
            Launch.vendorBuilder.Prepare(scene.m_prefabs);
            Launch.treasureChestBuilder.Prepare(scene.m_prefabs);
            EquipmentSceneService.Prepare(scene);

            // The ownership check is done once before the loop. When ExpandWorldOwnership reports
            // it owns "Dungeon", the dungeon factory is skipped for every prefab.
            bool dungeonOwnsProgression = ExpandWorldOwnership.Owns("Dungeon");
            // Indexing over the live list processes prefabs in list order. Each prefab gets one
            // PrefabEditContext sharing the rebuilt prefab index, and every service sees the edits
            // made by the services before it in this loop body.
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject prefab = scene.m_prefabs[i];
                // A null entry is skipped. The registration pass strips nulls, but this method
                // does not require that pass to have run first.
                if (prefab == null) continue;
                PrefabEditContext context = new PrefabEditContext(prefab, RuntimeRegistry.Prefabs);
                if (FeatureGate.Enabled(RuntimeFeature.FishingThrowing)) FishingThrowingContent.ApplySinglePrefab(prefab);
                WorldPrefabEditService.ApplySingle(context);
                SpecialObjectService.ApplySingle(context);
                TrapService.ApplySingle(context);
                AlchemyLabService.ApplySingle(context);
                if (FeatureGate.Enabled(RuntimeFeature.Loot)) Launch.vegetationDropFix.ApplySingle(context, scene);
                if (FeatureGate.Enabled(RuntimeFeature.World)) SaplingService.ApplySingle(context);
                if (FeatureGate.Enabled(RuntimeFeature.Building))
                {
                    Launch.craftingStationEdits.ApplySingle(context);
                    Launch.buildPieceBuilder.ApplySingle(context);
                }
                if (FeatureGate.Enabled(RuntimeFeature.World)) NorlazoBlueMushroomCultivation.PreparePrefab(prefab);
                if (FeatureGate.Enabled(RuntimeFeature.Production)) Launch.conversionEdits.ApplySingle(context);
                if (FeatureGate.Enabled(RuntimeFeature.World))
                {
                    Launch.vendorBuilder.ApplySingle(context);
                    if (!dungeonOwnsProgression) Launch.dungeonFactory.ApplySingle(context);
                }
                if (FeatureGate.Enabled(RuntimeFeature.Loot)) Launch.treasureChestBuilder.ApplySingle(context);
                EquipmentSceneService.ApplySingle(context);
            }

            // These finalizers run after the loop because they work on the outcome of the
            // per-prefab edits across the whole scene, such as station setup and authored
            // build-piece costs.
            if (FeatureGate.Enabled(RuntimeFeature.Building))
            {
                Launch.craftingStationEdits.FinalizeSetup();
                Launch.servingTrayBuilder.SetupBuildPieces(scene.m_prefabs);
                BuildPieceTableService.ValidateAuthoredCosts(AssetRegistry.BuildPieces, "BuildPiece");
            }
            // Converters are reconciled only after every prefab has had its conversion edits
            // applied.
            if (FeatureGate.Enabled(RuntimeFeature.Production)) Launch.conversionEdits.ReconcileConverters(scene.m_prefabs);
            if (FeatureGate.Enabled(RuntimeFeature.World))
                BuildPieceTableService.ValidateAuthoredCosts(AssetRegistry.Plants, "Plant");
            if (FeatureGate.Enabled(RuntimeFeature.Survival))
            {
                StatusEffectFactory.InitVisuals(scene);
            }
            // The pickaxe and quarry services use ApplyOnce entry points. QuarryStrikeService is
            // reconciled again from both ObjectDB paths.
            if (FeatureGate.Enabled(RuntimeFeature.Crafting)) PickaxeFixService.ApplyOnce(scene, RuntimeRegistry.Prefabs);
            if (FeatureGate.Enabled(RuntimeFeature.Equipment))
            {
                QuarryStrikeService.ApplyOnce(scene);
            }
            EquipmentSceneService.FinalizeSetup();
            BuildableTraderService.ReconcilePrefabStocks();

            // Audio is re-applied only after the prefab pass, with its effect rebinding, has
            // finished.
            AudioPrefabService.ApplyAfterFxRebinding();
            AlchemyGeneratedPrefabFactory.ScheduleRuntimeIcons(ObjectDB.instance);
            AlchemyIconDeveloperTool.TryStart(Launch.Instance);

            // The scene is marked initialized before the summary, diagnostics notification and
            // missing-reference audit. An exception in those later calls still leaves the scene
            // counted as done.
            _initializedScene = scene;
            ModLog.Info("[World] NORLAZO world content ready.");
            MissingItemFallbackRegistry.FlushSummary();
            ModLog.DiagnosticInfo("Lifecycle", "Unified ZNetScene setup completed for " + RuntimeRegistry.Prefabs.Count + " prefabs.");
            DiagnosticsCoordinator.NotifySceneReady(scene);
            MissingReferenceAuditService.RunAudit(scene, false);
            StartupProfiler.Log("ZNetScene InitializeSceneContent", sw);
        }

        /// <summary>
        /// Builds the mod's ObjectDB content, then reconciles terrain tools and quarry strikes
        /// against it. If the current ZNetScene was already initialized, generated alchemy and
        /// fletcher prefabs are re-registered, the index rebuilt and converters reconciled, so
        /// scene prefabs match the new ObjectDB.
        /// </summary>
        internal static void InitializeObjectDb(ObjectDB db)
        {
            Stopwatch sw = StartupProfiler.Start();
            ObjectDbContentService.InitializeAll(db);
            NorlazoTerrainRestore.Reconcile(db);
            QuarryStrikeService.ReconcileAfterLateEquipmentChanges();
            ZNetScene activeScene = ZNetScene.instance;
            // If the ObjectDB initializes before the scene, or the scene is a new instance, this
            // block is skipped. InitializeSceneContent then does the same registration when it
            // runs.
            if (activeScene != null && ReferenceEquals(_initializedScene, activeScene))
            {
                AlchemyGeneratedPrefabFactory.EnsureSceneRegistration(activeScene, true);
                Fletcher.FletcherPrefabService.RegisterScene(activeScene, true);
                RuntimeRegistry.Prefabs.Rebuild(activeScene.m_prefabs);
                if (FeatureGate.Enabled(RuntimeFeature.Production))
                    Launch.conversionEdits.ReconcileConverters(activeScene.m_prefabs);
            }
            DiagnosticsCoordinator.NotifyObjectDbReady(db);
            StartupProfiler.Log("ObjectDB InitializeObjectDb", sw);
        }

        /// <summary>
        /// Same sequence as InitializeObjectDb, except ObjectDbContentService takes its after-copy
        /// path. Keep the two in step when changing either one.
        /// </summary>
        internal static void ReinitializeObjectDbAfterCopy(ObjectDB db)
        {
            Stopwatch sw = StartupProfiler.Start();
            ObjectDbContentService.ReinitializeAfterCopy(db);
            NorlazoTerrainRestore.Reconcile(db);
            QuarryStrikeService.ReconcileAfterLateEquipmentChanges();
            ZNetScene activeScene = ZNetScene.instance;
            // Again gated on the active scene already being initialized. Otherwise the scene-side
            // steps wait for InitializeSceneContent.
            if (activeScene != null && ReferenceEquals(_initializedScene, activeScene))
            {
                AlchemyGeneratedPrefabFactory.EnsureSceneRegistration(activeScene, true);
                Fletcher.FletcherPrefabService.RegisterScene(activeScene, true);
                RuntimeRegistry.Prefabs.Rebuild(activeScene.m_prefabs);
                if (FeatureGate.Enabled(RuntimeFeature.Production))
                    Launch.conversionEdits.ReconcileConverters(activeScene.m_prefabs);
            }
            DiagnosticsCoordinator.NotifyObjectDbReady(db);
            StartupProfiler.Log("ObjectDB ReinitializeAfterCopy", sw);
        }

        /// <summary>
        /// Passes the audio manager straight to AudioPrefabService. Scene initialization later
        /// calls ApplyAfterFxRebinding on the same service.
        /// </summary>
        internal static void InitializeAudio(AudioMan audioMan)
        {
            AudioPrefabService.Apply(audioMan);
        }

        /// <summary>
        /// Wraps one prefab as an array for RegisterRange. A null prefab gives an empty array, so
        /// nothing is registered.
        /// </summary>
        private static GameObject[] Single(GameObject prefab)
        {
            return prefab != null ? new[] { prefab } : new GameObject[0];
        }
    }
}
