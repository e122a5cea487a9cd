/*
 * Boots the mod as a BepInEx plugin: Awake refuses to start beside a listed legacy content mod,
 * then runs seven timed stages (settings and sync, translations, runtime root, assets, equipment,
 * lifecycle and commands, Harmony patches), and Start repeats the conflict check before wiring
 * optional compatibility services. Update then drives ten per-frame services, each isolated by a
 * fault bitmask with optional timed retry. Any failure in Awake, or a late conflict in Start, goes
 * through SafeShutdown, which undoes every stage step by step and is guarded so it runs at most
 * once. Static helpers expose cloning, material copying and headless, dedicated-server and
 * ObjectDB checks to the rest of the mod.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using BepInEx;
using BepInEx.Bootstrap;
using Brivovel.Core.Configuration;
using Brivovel.Core.Assets;
using Brivovel.Core.Lifecycle;
using Brivovel.Building;
using Brivovel.Clutter;
using Brivovel.Vegetation;
using Brivovel.Crafting;
using System.Diagnostics;

namespace Brivovel.Core
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("randyknapp.mods.epicloot", BepInDependency.DependencyFlags.SoftDependency)]
    public class Launch : BaseUnityPlugin
    {
        /// <summary>
        /// PluginGUID also serves as the Harmony instance id, as the owner value matched when
        /// optional patches are rolled back, and as the identity passed to ServerSyncBridge.
        /// </summary>
        public const string PluginGUID = "brivovel.beldevio.RalneZo";
        public const string PluginName = "RalneZo";
        public const string PluginVersion = "2.1.1";

        // Soft detection constants. Sibling mods are optional and are only
        // referenced through these GUID strings and explicit availability checks.
        public const string MonsterMayhemGuid = "brivovel.beldevio.BrivovelMonsterMayhem";
        public const string HumanoidRandomizerGuid = "brivovel.beldevio.BrivovelHumanoidRandomizer";
        public const string ConstructionsGuid = "brivovel.beldevio.BrivovelConstructions";
        public const string FurnitureRebornGuid = "brivovel.beldevio.BrivovelFurnitureReborn";
        public const string ExplorerToolsGuid = "brivovel.beldevio.BrivovelExplorerTools";
        public const string RiverheimGuid = "dev.gurebu.riverheim.stable";

        /// <summary>
        /// Assigned only after the conflict check in Awake passes, and cleared at the end of
        /// SafeShutdown, so it stays null whenever startup was refused.
        /// </summary>
        internal static Launch Instance { get; private set; }
        /// <summary>
        /// Created in stage 7 of Awake and set to null during SafeShutdown once its patches are
        /// removed.
        /// </summary>
        private Harmony _harmony;
        /// <summary>
        /// Set on the first SafeShutdown call; it makes later SafeShutdown calls return at once and
        /// stops Update from ticking any service.
        /// </summary>
        private bool _shutdownStarted;

        /// <summary>
        /// These shared builder and edit instances are created when the class is first used, before
        /// Awake runs; PrepareLoadedAssets uses the clutter and vegetation builders, and
        /// SafeShutdown uses recipeFactory and fxReplacment.
        /// </summary>
        public readonly static FxReplacment fxReplacment = new FxReplacment();
        public readonly static DatabaseAddMethods databaseAddMethods = new DatabaseAddMethods();
        public readonly static ConversionChanges conversionEdits = new ConversionChanges();
        public readonly static BuildPieceBuilder buildPieceBuilder = new BuildPieceBuilder();
        public readonly static ClutterBuilder clutterBuilder = new ClutterBuilder();
        public readonly static VegetationBuilder vegetationBuilder = new VegetationBuilder();
        public readonly static RecipeFactory recipeFactory = new RecipeFactory();
        public readonly static ServingTrayBuilder servingTrayBuilder = new ServingTrayBuilder();
        public readonly static CraftingStationEdits craftingStationEdits = new CraftingStationEdits();
        public readonly static ItemEdits itemEdits = new ItemEdits();
        public readonly static RecipeEdits recipeEdits = new RecipeEdits();
        public readonly static VegetationDropFix vegetationDropFix = new VegetationDropFix();
        public readonly static Brivovel.Core.Translation.JsonLoader jsonLoader = new Brivovel.Core.Translation.JsonLoader();
        public readonly static Brivovel.NPC.VendorBuilder vendorBuilder = new Brivovel.NPC.VendorBuilder();
        public readonly static Brivovel.Locations.LocationBuilder locationBuilder = new Brivovel.Locations.LocationBuilder();
        public readonly static Brivovel.Locations.DungeonFactory dungeonFactory = new Brivovel.Locations.DungeonFactory();
        public readonly static Brivovel.Misc.TreasureChestBuilder treasureChestBuilder = new Brivovel.Misc.TreasureChestBuilder();
        /// <summary>
        /// Both are set by CreatePrefabContainer in Awake stage 3 and cleared by SafeShutdown.
        /// </summary>
        public static GameObject RootObject;
        public static GameObject PrefabContainer;

        /// <summary>
        /// Walks the loader's plugin table and compares each plugin's display name, ignoring case,
        /// with five legacy spellings; the GUID is only appended to the result. For a plugin named
        /// "brivovel papayon pack" with GUID g the result is "brivovel papayon pack [g]". The first
        /// match in dictionary order wins, and entries with no metadata are skipped.
        /// </summary>
        private static string DetectLegacyContentConflicts()
        {
            Dictionary<string, PluginInfo> plugins = Chainloader.PluginInfos;
            // A missing plugin table counts as no conflict.
            if (plugins == null) return string.Empty;
            foreach (KeyValuePair<string, PluginInfo> entry in plugins)
            {
                PluginInfo plugin = entry.Value;
                if (plugin == null || plugin.Metadata == null) continue;
                string name = plugin.Metadata.Name ?? string.Empty;
                string guid = plugin.Metadata.GUID ?? string.Empty;
                if (string.Equals(name, "BrivovelAmazingNatureResource", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, "brivovel amazing nature resource", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, "BrivovelPapayonPack", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, "brivovel papayonpack", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, "brivovel papayon pack", StringComparison.OrdinalIgnoreCase))
                    return name + " [" + guid + "]";
            }
            // An empty string means no conflict. Awake and Start test for this with IsNullOrEmpty.
            return string.Empty;
        }

        private void Awake()
        {
            // The check runs before Instance, logging or any stage is touched, so a refused start
            // leaves no state behind to undo.
            string compatibilityConflict = DetectLegacyContentConflicts();
            if (!string.IsNullOrEmpty(compatibilityConflict))
            {
                Logger.LogFatal("[Compatibility] NORLAZO is incompatible with " + compatibilityConflict + ". Remove the legacy content mod before enabling NORLAZO. NORLAZO startup aborted.");
                // Disabling the component keeps Unity from calling Update on it.
                enabled = false;
                return;
            }

            // Logging is set up first so every later stage can report through ModLog.
            Instance = this;
            Brivovel.Core.Diagnostics.ModLog.Initialize(Logger);
            Brivovel.Core.Diagnostics.StartupProfiler.Reset();
            // awakeTimer spans all seven stages; each stage also gets its own stopwatch in stage,
            // reused stage after stage.
            Stopwatch awakeTimer = Brivovel.Core.Diagnostics.StartupProfiler.Start();
            try
            {
                Stopwatch stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 1/7] Configuring settings and ServerSync...");
                // The sync bridge is initialized before any config class, which all receive this
                // plugin instance.
                ServerSyncBridge.Initialize(PluginGUID, PluginName, PluginVersion);
                UnboundConfig.Initialize(this);
                Brivovel.Equipment.ShieldStyleService.Initialize(this);
                Brivovel.Features.QualityOfLife.CartRecoveryConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.MicDropAndSneakConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.RawFishQolConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.NorlazoCorpseRunConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.CaveMushroomStatusConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.DeadheimQolConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.NextQolConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.YggdrasilQolConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.QuickChestStoreConfig.Initialize(this);
                Brivovel.Features.QualityOfLife.HearthstoneService.Initialize(this);
                Brivovel.Features.QualityOfLife.NorlazoAdminProtection.Initialize(this);
                Brivovel.Features.QualityOfLife.NorlazoAdvancedQol.Initialize(this);
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 1/7 Configuration + ServerSync", stage);

                stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 2/7] Loading translations...");
                // Translations load before the runtime root and assets.
                jsonLoader.LoadJson();
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 2/7 Localization", stage);

                stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 3/7] Preparing runtime objects...");
                CreatePrefabContainer();
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 3/7 Runtime root", stage);

                stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 4/7] Loading content assets; this step may take a while...");
                // A false result is turned into an exception so the catch below shuts everything
                // down and rethrows.
                if (!Brivovel.Core.Assets.AssetLoader.LoadAll())
                {
                    throw new InvalidOperationException("NORLAZO AssetLoader failed to load a content bundle.");
                }
                // Runs only after every bundle loaded, since it reads the lists filled in
                // AssetRegistry.
                PrepareLoadedAssets();
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 4/7 Asset loading + authored asset preparation", stage);

                stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 5/7] Initializing equipment...");
                // Receives the plugin's BepInEx Config file rather than the plugin itself.
                Brivovel.Equipment.EquipmentRuntime.Initialize(Config);
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 5/7 Equipment runtime", stage);

                stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 6/7] Preparing lifecycle and commands...");
                Brivovel.Core.Lifecycle.LifecycleCoordinator.Initialize();
                Brivovel.Core.Commands.NorlazoCommandService.Initialize();
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 6/7 Lifecycle reset/init", stage);

                stage = Brivovel.Core.Diagnostics.StartupProfiler.Start();
                Brivovel.Core.Diagnostics.ModLog.Info("[Startup 7/7] Registering gameplay patches...");
                // Patching is the last stage, so no patch from this assembly is active while the
                // earlier stages run.
                _harmony = new Harmony(PluginGUID);
                PatchHarmonyTypesSafely();
                // Receives the same Harmony instance, so its patches are removed with the rest by
                // UnpatchAll during shutdown.
                Brivovel.Equipment.AdventureBackpacksBoneGuard.InstallIfPresent(_harmony);
                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake 7/7 Harmony patches", stage);

                Brivovel.Core.Diagnostics.StartupProfiler.Log("Awake TOTAL", awakeTimer);
                // The report is written only when all stages finish; a failed start never reaches
                // this.
                Brivovel.Core.Diagnostics.StartupProfiler.WriteReport();
                Brivovel.Core.Diagnostics.ModLog.Info(Brivovel.Core.Diagnostics.RuntimeBuildIdentity.Describe() + " initialized.");
            }
            catch (Exception ex)
            {
                Brivovel.Core.Diagnostics.ModLog.Error("RalneZo initialization failed: " + ex);
                // SafeShutdown undoes whatever stages completed, and the rethrow lets the loader
                // see the failure; because _shutdownStarted is then set, later Update and
                // OnDestroy calls do nothing.
                SafeShutdown();
                throw;
            }
        }

        /// <summary>
        /// Applies each patch class in this assembly on its own: classes without
        /// CriticalHarmonyPatchAttribute that fail are rolled back and recorded as disabled while
        /// the rest go on, but a critical class that fails, or an optional one whose rollback
        /// fails, throws and so aborts Awake.
        /// </summary>
        private void PatchHarmonyTypesSafely()
        {
            // Health counts start from zero on each run, so the summary at the end describes only
            // this pass.
            Brivovel.Core.Diagnostics.HarmonyPatchHealthService.Reset();
            Type[] patchTypes = AccessTools.GetTypesFromAssembly(typeof(Launch).Assembly);
            for (int index = 0; index < patchTypes.Length; index++)
            {
                Type patchType = patchTypes[index];
                // Types carrying no HarmonyPatch attribute on the class or its own methods are
                // skipped, so unrelated types are never handed to Harmony.
                if (patchType == null || !HasHarmonyPatchMetadata(patchType))
                    continue;

                // The attribute is checked with inherit false, so a subclass of a critical class
                // is treated as optional unless it carries the attribute itself.
                bool critical = Attribute.IsDefined(patchType, typeof(CriticalHarmonyPatchAttribute), false);
                try
                {
                    // A class can patch several methods and fail partway, leaving some of its
                    // patches applied; the rollback below removes them.
                    _harmony.CreateClassProcessor(patchType).Patch();
                    Brivovel.Core.Diagnostics.HarmonyPatchHealthService.MarkAvailable(patchType);
                }
                catch (Exception ex)
                {
                    if (!critical)
                    {
                        // If rollback itself fails, part of the class may still be applied, so the
                        // failure is escalated to critical rather than recorded as disabled.
                        try { RollbackPatchType(patchType); }
                        catch (Exception rollbackEx)
                        {
                            Brivovel.Core.Diagnostics.HarmonyPatchHealthService.MarkCriticalFailure(patchType, rollbackEx);
                            throw new InvalidOperationException("Cannot safely roll back optional NORLAZO patch " + patchType.FullName, rollbackEx);
                        }
                        Brivovel.Core.Diagnostics.HarmonyPatchHealthService.MarkDisabled(patchType, ex);
                        continue;
                    }

                    Brivovel.Core.Diagnostics.HarmonyPatchHealthService.MarkCriticalFailure(patchType, ex);
                    Brivovel.Core.Diagnostics.ModLog.Error(
                        "[Harmony] Critical NORLAZO lifecycle/content patch failed; initialization is aborted: " +
                        patchType.FullName + "\n" + ex);
                    throw new InvalidOperationException("Critical Harmony patch failed: " + patchType.FullName, ex);
                }
            }

            // Any disabled or critical entry raises the summary to a warning; otherwise it goes to
            // the diagnostic channel.
            if (Brivovel.Core.Diagnostics.HarmonyPatchHealthService.DisabledCount > 0 ||
                Brivovel.Core.Diagnostics.HarmonyPatchHealthService.CriticalFailureCount > 0)
                Brivovel.Core.Diagnostics.ModLog.Warning("[Harmony] " + Brivovel.Core.Diagnostics.HarmonyPatchHealthService.GetDiagnosticSummary() + ".");
            else
                Brivovel.Core.Diagnostics.ModLog.DiagnosticInfo("Harmony", Brivovel.Core.Diagnostics.HarmonyPatchHealthService.GetDiagnosticSummary() + ".");
        }

        /// <summary>
        /// Removes whatever patches the given class managed to apply before it failed, looking
        /// through all four patch kinds on every patched method.
        /// </summary>
        private void RollbackPatchType(Type patchType)
        {
            // Copying into a list first means unpatching inside the loop does not change the
            // sequence being walked.
            var originals = new List<MethodBase>(Harmony.GetAllPatchedMethods());
            foreach (MethodBase original in originals)
            {
                HarmonyLib.Patches info = Harmony.GetPatchInfo(original);
                if (info == null) continue;
                RollbackPatchGroup(original, patchType, info.Prefixes);
                RollbackPatchGroup(original, patchType, info.Postfixes);
                RollbackPatchGroup(original, patchType, info.Transpilers);
                RollbackPatchGroup(original, patchType, info.Finalizers);
            }
        }

        /// <summary>
        /// Unpatches a method only if it was added under this plugin's Harmony id and is declared
        /// directly on the failed class, so patches from other mods or other classes on the same
        /// original stay in place.
        /// </summary>
        private void RollbackPatchGroup(MethodBase original, Type patchType, IEnumerable<HarmonyLib.Patch> patches)
        {
            foreach (HarmonyLib.Patch patch in patches)
            {
                if (patch == null || patch.owner != PluginGUID) continue;
                MethodInfo method = patch.PatchMethod;
                if (method != null && method.DeclaringType == patchType)
                    _harmony.Unpatch(original, method);
            }
        }

        /// <summary>
        /// True when the class or one of its own declared methods, of any visibility or
        /// static-ness, carries HarmonyPatch; DeclaredOnly keeps inherited methods from counting.
        /// </summary>
        private static bool HasHarmonyPatchMetadata(Type type)
        {
            if (type == null) return false;
            if (Attribute.IsDefined(type, typeof(HarmonyPatch), false)) return true;
            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic |
                                                   BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
            for (int index = 0; index < methods.Length; index++)
                if (Attribute.IsDefined(methods[index], typeof(HarmonyPatch), false))
                    return true;
            return false;
        }
        private void Start()
        {
            // Plugins loaded after this one are only listed once Awake has returned, so the
            // check runs again here, after the loader has gone through every plugin.
            string lateConflict = DetectLegacyContentConflicts();
            // Unlike Awake, earlier stages may already have run here, so the late refusal calls
            // SafeShutdown before disabling the component.
            if (!string.IsNullOrEmpty(lateConflict))
            {
                Logger.LogFatal("[Compatibility] NORLAZO is incompatible with " + lateConflict + ". Remove the legacy content mod before enabling NORLAZO. NORLAZO startup aborted.");
                SafeShutdown();
                enabled = false;
                return;
            }
            // These services run after all plugins have loaded, which is when their optional
            // targets can be detected.
            Brivovel.Core.Compatibility.PathOfValheimanCompatibility.Initialize(Logger);
            // It must run after Awake-phase AssetLoader/JSON initialization on
            // dedicated servers, where Start can precede the ObjectDB Awake hook.
            Brivovel.Core.Compatibility.EpicLootCompatibilityService.Initialize();
            // Uses the Harmony instance from Awake, so its patches are removed together with the
            // rest during shutdown.
            Brivovel.Core.Compatibility.MassFarmingCompatibilityService.InstallIfPresent(_harmony);
            // The services below report at most once each, guarding against Start-time state being
            // logged repeatedly.
            Brivovel.Core.Diagnostics.HarmonyCompatibilityDiagnosticService.ReportOnce();
            Brivovel.Core.Compatibility.RiverheimCompatibilityService.LogDecisionOnce();
        }



        /// <summary>
        /// Turns the loaded asset lists into game-ready objects in five timed groups: generated
        /// food and curse artifacts, DeepNorth build-piece preparation, clutter, vegetation and
        /// plants, and status effects.
        /// </summary>
        private static void PrepareLoadedAssets()
        {
            Stopwatch timer = Brivovel.Core.Diagnostics.StartupProfiler.Start();
            Brivovel.Crafting.GeneratedFoodPrefabBuilder.Build();
            Brivovel.Features.Forsaken.CurseArtifactPrefabFactory.Build();
            Brivovel.Core.Diagnostics.StartupProfiler.Log("PrepareLoadedAssets generated food + authored curse artifacts", timer);

            timer = Brivovel.Core.Diagnostics.StartupProfiler.Start();
            // Each build piece is passed to the DeepNorth helper one at a time, in registry order.
            for (int index = 0; index < Brivovel.Core.Assets.AssetRegistry.BuildPieces.Count; index++)
                Brivovel.Core.Compatibility.DeepNorthPieceCompat.PrepareCustomBuildPiece(Brivovel.Core.Assets.AssetRegistry.BuildPieces[index]);
            Brivovel.Core.Diagnostics.StartupProfiler.Log("PrepareLoadedAssets DeepNorth build-piece compatibility", timer);

            timer = Brivovel.Core.Diagnostics.StartupProfiler.Start();
            clutterBuilder.createClutterObjects(Brivovel.Core.Assets.AssetRegistry.Clutter);
            Brivovel.Core.Diagnostics.StartupProfiler.Log("PrepareLoadedAssets Clutter registration", timer);

            timer = Brivovel.Core.Diagnostics.StartupProfiler.Start();
            vegetationBuilder.createVegetationObjects(Brivovel.Core.Assets.AssetRegistry.Vegetation);
            // Plants go through the same vegetation builder as ordinary vegetation, as a second
            // list.
            vegetationBuilder.createVegetationObjects(Brivovel.Core.Assets.AssetRegistry.Plants);
            Brivovel.Core.Diagnostics.StartupProfiler.Log("PrepareLoadedAssets Vegetation/plant registration", timer);

            timer = Brivovel.Core.Diagnostics.StartupProfiler.Start();
            // Explicit icons are bound before the generated status effects are built.
            Brivovel.Status.StatusEffectFactory.BindExplicitIcons();
            Brivovel.Status.StatusEffectFactory.BuildGeneratedStatusEffects(Brivovel.Core.Assets.AssetRegistry.GeneratedStatusEffects);
            Brivovel.Core.Diagnostics.StartupProfiler.Log("PrepareLoadedAssets Generated status effects", timer);
        }        

        /// <summary>Creates the persistent runtime root used for silent prefab staging.</summary>
        public void CreatePrefabContainer()
        {
            // DontDestroyOnLoad keeps the root, and all staged prefabs under it, alive across
            // scene loads until SafeShutdown destroys it.
            RootObject = new GameObject("_RalneZoRoot");
            UnityEngine.Object.DontDestroyOnLoad(RootObject);
            PrefabContainer = new GameObject("Prefabs");
            // Passing false keeps the child's local position, rotation and scale instead of
            // preserving its world values.
            PrefabContainer.transform.SetParent(RootObject.transform, false);
            // Because Prefabs is inactive, any object parented under it is inactive in the
            // hierarchy, so Unity does not run its components' Awake or Update while it is staged
            // there.
            PrefabContainer.SetActive(false);
        }

        /// <summary>
        /// Clones through the shared silent strategy.
        /// </summary>
        public static GameObject CloneMe(GameObject source, string name)
        {
            // Both flags are passed as true to the shared clone service for every call made
            // through here.
            return Brivovel.Core.Runtime.PrefabCloneService.Clone(source, name, true, true);
        }

        /// <summary>
        /// Preserves the historical material refresh step after silent cloning.
        /// </summary>
        public static GameObject FixMaterials(GameObject clone, GameObject source)
        {
            // A null clone comes back unchanged, and a null source leaves the clone untouched.
            if (clone == null || source == null)
            {
                return clone;
            }

            // Dedicated servers skip material copying, since they render nothing.
            if (IsHeadless())
            {
                return clone;
            }

            // Renderers are matched by GameObject name, not by position in the hierarchy, so
            // renamed or reordered children still line up.
            MeshRenderer[] sourceRenderers = source.GetComponentsInChildren<MeshRenderer>();
            MeshRenderer[] cloneRenderers = clone.GetComponentsInChildren<MeshRenderer>();

            for (int i = 0; i < sourceRenderers.Length; i++)
            {
                string name = sourceRenderers[i].name;
                // Only the first clone renderer with a matching name receives the materials; if
                // two source renderers share a name, both write to that same clone renderer and
                // the later one wins, while source renderers with no match are skipped.
                for (int j = 0; j < cloneRenderers.Length; j++)
                {
                    if (cloneRenderers[j].name != name)
                    {
                        continue;
                    }

                    cloneRenderers[j].sharedMaterials = sourceRenderers[i].sharedMaterials;
                    break;
                }
            }

            return clone;
        }

        /// <summary>
        /// One retry time per Update service index 0 to 9; a value of 0 means the service has no
        /// timed retry.
        /// </summary>
        private static readonly float[] FrameRetryAt = new float[10];
        /// <summary>
        /// Bitmask of failed services, where bit i set means service i is currently switched off;
        /// the ten indexes fit well inside 32 bits.
        /// </summary>
        private static uint _frameFaults;
        /// <summary>
        /// Clears every fault and retry time at once, turning all ten services back on.
        /// </summary>
        internal static void ResetFrameFaults()
        {
            _frameFaults = 0;
            Array.Clear(FrameRetryAt, 0, FrameRetryAt.Length);
        }

        /// <summary>
        /// True if this service is not in failure backoff. Expired
        /// backoffs are re-enabled. A bool mask cannot retry after failure.
        /// </summary>
        private static bool FrameReady(int index)
        {
            // Example: service 2 fails when unscaled time is 100, so its retry time is 105; a call
            // at 104.9 returns false, and a call at 105 clears bit 2 and returns true.
            uint bit = 1U << index;
            if ((_frameFaults & bit) == 0)
                return true;
            // A retry time of 0 keeps the service off until ResetFrameFaults; unscaled time is
            // used so a paused or slowed game still counts down.
            if (FrameRetryAt[index] <= 0f || Time.unscaledTime < FrameRetryAt[index])
                return false;
            _frameFaults &= ~bit;
            return true;
        }

        /// <summary>
        /// Isolates deterministic failures per service. World-interaction
        /// services use a short backoff; other services fail closed until a
        /// world reset. No exception path leaves a combat service enabled again.
        /// </summary>
        private static void FrameFault(int index, string name, Exception error)
        {
            _frameFaults |= 1U << index;
            // Indexes 2, 6 and 8 are the sleep-sharing, thrown-weapon pin and pollination ticks;
            // every other index gets 0 and stays off.
            bool backoff = index == 2 || index == 6 || index == 8;
            FrameRetryAt[index] = backoff ? Time.unscaledTime + 5f : 0f;
            // The log key includes the service name, so each service has its own once-only
            // warning.
            Brivovel.Core.Diagnostics.ModLog.WarningOnce(
                "norlazo-launch-frame:" + name,
                "NORLAZO frame service " + (backoff ? "backed off for 5 seconds: " : "disabled until world reset: ") + name + ": " + error);
            try
            {
                // The combat services and the map coordinate overlay are reset so they are not
                // left partway through a frame; the other services need no cleanup here.
                if (index == 3) Brivovel.Features.Combat.CombatFlowService.Reset(true);
                else if (index == 4) Brivovel.Features.Combat.CombatComboService.Reset();
                else if (index == 5) Brivovel.Features.Combat.CombatQoLService.Reset();
                else if (index == 9) Brivovel.Features.QualityOfLife.NextMapCoordinateOverlay.Reset();
            }
            catch (Exception cleanupError)
            {
                // Cleanup errors are logged and swallowed, so one failing service cannot break
                // Update for the rest.
                Brivovel.Core.Diagnostics.ModLog.WarningOnce(
                    "norlazo-launch-frame-cleanup:" + name, cleanupError.ToString());
            }
        }

        /// <summary>
        /// Each service runs under its own fault index, so a throw only switches that one service
        /// off. Services that draw or read player input are skipped on headless servers, and the
        /// main menu logo ticks only while there is no local player.
        /// </summary>
        private void Update()
        {
            if (_shutdownStarted) return;

            // Queried once per frame; IsHeadless caches its answer after the first call.
            bool headless = IsHeadless();
            if (!headless)
            {
                if (FrameReady(0) && Player.m_localPlayer == null)
                {
                    try { Brivovel.Features.Interface.MainMenuLogoService.Tick(); }
                    catch (Exception ex) { FrameFault(0, "MainMenuLogoService.Tick", ex); }
                }
                if (FrameReady(1))
                {
                    try { Brivovel.Features.Interface.UnlockNotificationService.Update(); }
                    catch (Exception ex) { FrameFault(1, "UnlockNotificationService.Update", ex); }
                }
            }
            if (FrameReady(2))
            {
                try { Brivovel.Features.ShareSleepService.Tick(); }
                catch (Exception ex) { FrameFault(2, "ShareSleepService.Tick", ex); }
            }
            if (!headless)
            {
                if (FrameReady(3)) { try { Brivovel.Features.Combat.CombatFlowService.TickInput(); } catch (Exception ex) { FrameFault(3, "CombatFlowService.TickInput", ex); } }
                if (FrameReady(4)) { try { Brivovel.Features.Combat.CombatComboService.Tick(); } catch (Exception ex) { FrameFault(4, "CombatComboService.Tick", ex); } }
                if (FrameReady(5)) { try { Brivovel.Features.Combat.CombatQoLService.TickUtilityOffhand(); } catch (Exception ex) { FrameFault(5, "CombatQoLService.TickUtilityOffhand", ex); } }
            }
            if (FrameReady(6))
            {
                try { Brivovel.Features.FishingThrowing.ThrownWeaponRecovery.TickPins(); }
                catch (Exception ex) { FrameFault(6, "ThrownWeaponRecovery.TickPins", ex); }
            }
            if (FrameReady(7) && !headless)
            {
                try { Brivovel.Features.Interface.MapPinService.Tick(); }
                catch (Exception ex) { FrameFault(7, "MapPinService.Tick", ex); }
            }
            if (FrameReady(8))
            {
                try { Brivovel.Features.Farming.FarmingPollinationService.Tick(); }
                catch (Exception ex) { FrameFault(8, "FarmingPollinationService.Tick", ex); }
            }
            if (FrameReady(9) && !headless)
            {
                try { Brivovel.Features.QualityOfLife.NextMapCoordinateOverlay.Tick(); }
                catch (Exception ex) { FrameFault(9, "NextMapCoordinateOverlay.Tick", ex); }
            }
        }

        private void OnDestroy()
        {
            // Shutdown is guarded, so this does nothing if Awake or Start has already shut down.
            SafeShutdown();
        }

        private void SafeShutdown()
        {
            // The flag is set before any step runs, so a shutdown step that leads back here
            // returns at once.
            if (_shutdownStarted) return;
            _shutdownStarted = true;

            TryShutdownStep("Synchronized config callbacks", Brivovel.Core.Configuration.SynchronizedConfigRuntimeCoordinator.Reset);
            TryShutdownStep("Fletcher legacy recipes", Brivovel.Fletcher.FletcherLegacyRecipes.Reset);
            TryShutdownStep("Fletcher prefab runtime", Brivovel.Fletcher.FletcherPrefabService.Reset);
            // UnpatchAll with this instance's id removes every patch added under PluginGUID,
            // including those added by the compatibility installers, before the equipment, recipe
            // and asset state is reset below.
            TryShutdownStep("Harmony.UnpatchSelf", delegate { if (_harmony != null) _harmony.UnpatchAll(_harmony.Id); });
            _harmony = null;

            TryShutdownStep("EquipmentCombat transitions", delegate
            {
                Brivovel.Features.Combat.EquipmentTransitionCoordinator.Reset();
            });
            TryShutdownStep("EquipmentRuntime", Brivovel.Equipment.EquipmentRuntime.Shutdown);
            TryShutdownStep("InventoryStatusHud", Brivovel.Features.Interface.InventoryStatusHudService.Reset);
            TryShutdownStep("RecipeFactory", delegate
            {
                // ObjectDB.instance is passed as it stands, even when no world is loaded.
                recipeFactory.ReleaseRecipes(ObjectDB.instance);
            });
            TryShutdownStep("LifecycleCoordinator", Brivovel.Core.Lifecycle.LifecycleCoordinator.Reset);
            TryShutdownStep("AssetLoader diagnostics", Brivovel.Core.Assets.AssetLoader.StopDiagnosticCapture);
            TryShutdownStep("FxReplacement cache", fxReplacment.InvalidateCache);
            TryShutdownStep("ShaderReplacement materials", Brivovel.Core.Assets.ShaderReplacment.ClearRegisteredMaterials);
            TryShutdownStep("AssetRegistry", Brivovel.Core.Assets.AssetRegistry.Reset);
            TryShutdownStep("AssetBundleRegistry", Brivovel.Core.Assets.AssetBundleRegistry.Reset);
            TryShutdownStep("HarmonyCompatibility diagnostics", Brivovel.Core.Diagnostics.HarmonyCompatibilityDiagnosticService.Reset);
            TryShutdownStep("HarmonyPatchHealth", Brivovel.Core.Diagnostics.HarmonyPatchHealthService.Reset);
            TryShutdownStep("ItemQualityIconPresenter", Brivovel.Patches.Features.ItemQualityIconPresenter.Reset);
            TryShutdownStep("NorlazoCommandService", Brivovel.Core.Commands.NorlazoCommandService.Reset);
            TryShutdownStep("StationTutorialService", Brivovel.Features.StationTutorialService.Reset);
            TryShutdownStep("TutorialRegistry", Brivovel.Features.TutorialRegistry.Reset);
            TryShutdownStep("ShareSleep", Brivovel.Features.ShareSleepService.Reset);
            TryShutdownStep("UnboundConfig", UnboundConfig.Reset);
            TryShutdownStep("ServerSyncBridge", ServerSyncBridge.Reset);

            // Destroying the root also destroys every staged prefab under the Prefabs child.
            if (RootObject != null)
                TryShutdownStep("RootObject", delegate { UnityEngine.Object.Destroy(RootObject); });

            PrefabContainer = null;
            RootObject = null;
            Instance = null;
            // The logger is reset last so every earlier step can still report its failures.
            Brivovel.Core.Diagnostics.ModLog.Reset();
        }

        /// <summary>
        /// Runs a single shutdown step and turns any exception into a warning, so one failing step
        /// never stops the steps after it.
        /// </summary>
        private static void TryShutdownStep(string name, Action action)
        {
            if (action == null)
                return;

            try
            {
                action();
            }
            catch (Exception ex)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("Shutdown step failed [" + name + "]: " + ex);
            }
        }

        /// <summary>
        /// Null until IsHeadless first runs; after that the cached answer is returned for the rest
        /// of the session.
        /// </summary>
        private static bool? _headlessMode;

        /// <summary>True when running as dedicated server (batch mode OR null graphics device).</summary>
        public static bool IsHeadless()
        {
            if (_headlessMode.HasValue) return _headlessMode.Value;
            // Batch mode alone settles it; otherwise a Null graphics device also counts as
            // headless.
            bool headless = Application.isBatchMode;
            if (!headless)
            {
                try
                {
                    headless = SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null;
                }
                catch (Exception) { }
            }
            _headlessMode = headless;
            return headless;
        }

        /// <summary>
        /// Dedicated marker. ZNet.IsDedicated() exists only on the server instance;
        /// on a client it returns false even when the server is dedicated, so it cannot be used
        /// alone from global runtime code.
        /// </summary>
        public static bool IsDedicatedServer()
        {
            // On a client connected to a dedicated server, both parts are false, so this returns
            // false there.
            return IsHeadless() || (ZNet.instance != null && ZNet.instance.IsDedicated());
        }

        /// <summary>
        /// True when ObjectDB exists and is populated with its item and recipe data.
        /// </summary>
        internal static bool IsObjectDBValid()
        {
            // Beyond null checks, the database counts as ready only when it holds items and
            // resolves the "Amber" prefab by name, so an empty or partly filled database fails the
            // check.
            ObjectDB db = ObjectDB.instance;
            return db != null && db.m_items != null && db.m_recipes != null &&
                   db.m_items.Count > 0 && db.GetItemPrefab("Amber") != null;
        }
    }
}
