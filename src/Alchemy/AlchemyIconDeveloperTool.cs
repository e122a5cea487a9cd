/*
 * Renders PNG icons for item prefabs on the client. It clones a prefab's presentation subtree
 * under a hidden, inactive stage, strips its behaviours and physics, and photographs it with an
 * orthographic camera into a 256x256 render texture. TryStart and TryStartManual launch
 * GenerateAllCoroutine over every catalog definition, and TryStartSingle launches
 * GenerateOneCoroutine for one looked-up prefab; both coroutines call BakeOne for each prefab. The
 * static _running flag is shared by every entry point: it is set before a coroutine is scheduled
 * and cleared in that coroutine's finally block, so only one bake runs at a time. The batch path
 * also writes a TSV manifest, a status-to-icon map and a text summary next to the PNGs.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Alchemy
{
    /// <summary>
    /// Disabled-by-default, client-only developer utility. It instantiates transient
    /// client prefab clones in an isolated preview layer, renders PNG icons, writes
    /// them under the player's BepInEx config path and immediately destroys the clones.
    /// It never mutates ZNetScene, ObjectDB, recipes, stations, skills or persistent
    /// player data and must never affect gameplay or dedicated servers.
    /// Missing generated prefabs are reported; the tool intentionally does not reuse
    /// vanilla item or effect prefabs as substitute Alchemy icons.
    /// </summary>
    internal static class AlchemyIconDeveloperTool
    {
        // Keep this false for normal releases/profiles. Set it to true to export PNGs
        // automatically once the generated prefabs are built.
        internal const bool GenerateAlchemyIcons = false;

        /// <summary>
        /// Width and height in pixels of the render texture and the readback texture, and the basis
        /// for the badge layout; at 256 the validator sees 65536 pixels.
        /// </summary>
        private const int IconSize = 256;
        /// <summary>
        /// The camera distance is the largest bounds extent times this value, floored at 1; an
        /// extent of 2 puts the camera 5.5 units from the bounds centre.
        /// </summary>
        private const float CameraDistanceMultiplier = 2.75f;
        /// <summary>
        /// Every camera and light culling mask below is int.MinValue, whose only set bit is bit 31.
        /// They therefore see only objects moved to this layer.
        /// </summary>
        private const int PreviewLayer = 31;
        /// <summary>
        /// Folder under BepInEx's config path that holds both output subfolders below.
        /// </summary>
        private const string OutputRootFolder = "RalneZo";
        /// <summary>
        /// Subfolder for the batch bake, holding the PNGs plus BAKE_MANIFEST.tsv,
        /// STATUS_ICON_MAP.tsv and BAKE_SUMMARY.txt.
        /// </summary>
        private const string OutputFolderName = "NORLAZO_Alchemy_GeneratedIcons";
        /// <summary>
        /// Subfolder for TryStartSingle output; only PNGs are written here, never the report files.
        /// </summary>
        private const string SingleOutputFolderName = "NORLAZO_Prefab_Icons";

        // UnityEngine.ImageConversion lives in the separate Unity ImageConversion
        // module that some modern Valheim installs do not ship. It is still a
        // native Unity method (not Valheim game code), resolved lazily on first
        // use so the plugin keeps loading on installs that strip that module.
        private static System.Reflection.MethodInfo _pngEncoder;
        /// <summary>
        /// Set on the first EncodePngThroughUnity call, before the lookup runs, so the reflection
        /// search happens at most once. When the search finds nothing, _pngEncoder stays null and
        /// every later call throws immediately.
        /// </summary>
        private static bool _pngEncoderResolved;

        /// <summary>
        /// Returns PNG bytes for texture through the reflected static
        /// ImageConversion.EncodeToPNG(Texture2D). A null texture yields null, and an unresolvable
        /// encoder raises NotSupportedException, which BakeOne reports as that item's failure.
        /// </summary>
        private static byte[] EncodePngThroughUnity(Texture2D texture)
        {
            if (texture == null) return null;
            if (!_pngEncoderResolved)
            {
                _pngEncoderResolved = true;
                // Tries the assembly-qualified name first; passing false makes Type.GetType return
                // null instead of throwing when the module is absent.
                Type converter = Type.GetType(
                    "UnityEngine.ImageConversion, UnityEngine.ImageConversionModule", false);
                if (converter == null)
                {
                    // Fallback: scans the assemblies already loaded into the domain for one whose
                    // simple name matches, then takes the type from it.
                    foreach (System.Reflection.Assembly assembly
                        in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.GetName().Name == "UnityEngine.ImageConversionModule")
                        {
                            converter = assembly.GetType(
                                "UnityEngine.ImageConversion", false);
                            break;
                        }
                    }
                }
                // Binds only the public static overload taking exactly one Texture2D, so any other
                // overload with the same name is not picked.
                if (converter != null)
                    _pngEncoder = converter.GetMethod(
                        "EncodeToPNG",
                        System.Reflection.BindingFlags.Static
                            | System.Reflection.BindingFlags.Public,
                        null,
                        new[] { typeof(Texture2D) },
                        null);
            }
            if (_pngEncoder == null)
                throw new NotSupportedException(
                    "UnityEngine.ImageConversion.EncodeToPNG unavailable; icon bake aborted without altering any asset.");
            // The method is static, so the invoke target is null. The result is cast with as,
            // which gives null if the call returns anything other than byte[].
            return _pngEncoder.Invoke(null, new object[] { texture }) as byte[];
        }

        /// <summary>
        /// True from the moment a bake is scheduled until that coroutine's finally block runs;
        /// shared by batch and single bakes.
        /// </summary>
        private static bool _running;
        /// <summary>
        /// Set only when TryStart's batch launch succeeds, so later TryStart calls in the same load
        /// do nothing until Reset.
        /// </summary>
        private static bool _autoStarted;

        internal static bool IsRunning => _running;

        /// <summary>
        /// Batch output path: &lt;BepInEx config&gt;/RalneZo/NORLAZO_Alchemy_GeneratedIcons.
        /// </summary>
        internal static string OutputDirectory =>
            Path.Combine(BepInEx.Paths.ConfigPath, OutputRootFolder, OutputFolderName);

        /// <summary>
        /// Automatic batch launch. While GenerateAlchemyIcons is false it returns at the first
        /// check. A missing host or unbuilt prefabs return silently. A launch refused by
        /// TryStartManual leaves _autoStarted false, so a later call can try again.
        /// </summary>
        internal static void TryStart(MonoBehaviour host)
        {
            // Start at most once per load.
            if (!GenerateAlchemyIcons || _autoStarted || _running) return;
            if (host == null || !AlchemyGeneratedPrefabFactory.IsBuilt) return;
            // The result of TryStartManual becomes the once-per-load latch; its message is logged
            // whether or not the launch was accepted.
            _autoStarted = TryStartManual(host, out string message);
            ModLog.Info("[AlchemyIconBaker] " + message);
        }

        /// <summary>
        /// Manual in-game trigger. It is accepted after the world is loaded; it does not
        /// require reloading or starting a second render. While already running, the
        /// request is rejected because Unity render textures are shared global state.
        /// </summary>
        internal static bool TryStartManual(MonoBehaviour host, out string message)
        {
            // Each refusal below returns false with a message and leaves _running untouched, so
            // nothing is scheduled and a later retry is possible.
            if (Brivovel.Core.Launch.IsDedicatedServer())
            {
                message = "Alchemy icon baking is client-only and cannot run on a dedicated server.";
                return false;
            }
            if (host == null)
            {
                message = "Alchemy icon baker has no coroutine host.";
                return false;
            }
            if (_running)
            {
                message = "Alchemy icon baker is already running. Output: " + OutputDirectory;
                return false;
            }

            // An ObjectDB with no items is treated the same as a missing one, because the batch
            // looks every prefab up there.
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_items == null || db.m_items.Count == 0)
            {
                message = "ObjectDB is not ready yet. Enter a loaded world and run the command again.";
                return false;
            }
            if (ZNetScene.instance == null || ZNetScene.instance.m_prefabs == null)
            {
                message = "ZNetScene is not ready yet. Enter a loaded world and run the command again.";
                return false;
            }
            if (!AlchemyGeneratedPrefabFactory.IsBuilt)
            {
                message = "Procedural Alchemy prefabs are not built yet. Enter a loaded world and run the command again.";
                return false;
            }

            // Read only to refuse an empty catalog and to count items for the message;
            // GenerateAllCoroutine reads the catalog again itself.
            AlchemyGeneratedItemDefinition[] definitions = AlchemyGeneratedPrefabCatalog.Definitions;
            if (definitions == null || definitions.Length == 0)
            {
                message = "Canonical Alchemy generated catalog is empty; nothing was started.";
                return false;
            }

            // Set before StartCoroutine so that a second request in the same frame is rejected;
            // the coroutine's finally block clears it.
            _running = true;
            // The coroutine receives this ObjectDB instance and looks prefabs up in it, not in
            // ObjectDB.instance at run time.
            host.StartCoroutine(GenerateAllCoroutine(db));
            message = "Alchemy icon bake started for " + definitions.Length
                      + " generated items. Output: " + OutputDirectory;
            return true;
        }


        /// <summary>
        /// Bakes one already registered prefab. This is intentionally independent of
        /// BrivovelConfig and has a fixed output path, so it can be used to validate the
        /// renderer after changing the global constant. It does not touch Valheim data.
        /// </summary>
        internal static bool TryStartSingle(
            MonoBehaviour host,
            string prefabId,
            out string message)
        {
            if (Brivovel.Core.Launch.IsDedicatedServer())
            {
                message = "Prefab icon baking is client-only.";
                return false;
            }
            // Shares _running with the batch bake, so a single bake is refused while a batch runs,
            // and the reverse.
            if (host == null || _running)
            {
                message = host == null
                    ? "Icon baker has no coroutine host."
                    : "Another NORLAZO icon bake is already running.";
                return false;
            }
            // Empty IDs and IDs longer than 128 characters are refused before any lookup.
            if (string.IsNullOrEmpty(prefabId) || prefabId.Length > 128)
            {
                message = "Usage: norlazo_bake_icon <prefabId> (1-128 characters).";
                return false;
            }
            // Only ASCII letters, digits, underscore and hyphen pass, which keeps the ID usable as
            // a file name component; "Potion_01" passes, while "a/b" or "x y" is refused.
            for (int i = 0; i < prefabId.Length; i++)
            {
                char c = prefabId[i];
                bool safe = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')
                    || (c >= '0' && c <= '9') || c == '_' || c == '-';
                if (!safe)
                {
                    message = "Invalid prefab ID. Only letters, digits, '_' and '-' are accepted.";
                    return false;
                }
            }

            // Both registries must be populated, because the lookup below can fall through from
            // ObjectDB to ZNetScene.
            ObjectDB db = ObjectDB.instance;
            ZNetScene scene = ZNetScene.instance;
            if (db == null || db.m_items == null || db.m_items.Count == 0
                || scene == null || scene.m_prefabs == null)
            {
                message = "ObjectDB/ZNetScene not ready. Load into a world and retry.";
                return false;
            }
            // Item prefabs are looked up first, then any ZNetScene prefab, so non-item prefabs can
            // also be baked here.
            GameObject prefab = db.GetItemPrefab(prefabId);
            if (prefab == null) prefab = scene.GetPrefab(prefabId);
            if (prefab == null)
            {
                message = "Prefab not registered in ObjectDB/ZNetScene: " + prefabId;
                return false;
            }

            _running = true;
            // If scheduling throws, _running is rolled back; otherwise the flag would stay set
            // with no coroutine left to clear it.
            try { host.StartCoroutine(GenerateOneCoroutine(prefab, prefabId)); }
            catch (Exception e)
            {
                _running = false;
                message = "Could not schedule prefab icon bake: " + e.Message;
                return false;
            }
            // The reported folder is where BakeOne will write <prefabId>_icon.png.
            message = "Icon bake queued for " + prefabId + ". Output: "
                      + Path.Combine(
                          BepInEx.Paths.ConfigPath,
                          OutputRootFolder,
                          SingleOutputFolderName);
            return true;
        }

        private static IEnumerator GenerateOneCoroutine(
            GameObject prefab,
            string prefabId)
        {
            // Waits one frame and then for end of frame before rendering, so the frame that queued
            // the request finishes first.
            yield return null;
            yield return new WaitForEndOfFrame();

            try
            {
                string folder = Path.Combine(
                    BepInEx.Paths.ConfigPath,
                    OutputRootFolder,
                    SingleOutputFolderName);
                // CreateDirectory does nothing when the folder already exists; an existing PNG
                // with the same name is overwritten by BakeOne.
                Directory.CreateDirectory(folder);
                string output = Path.Combine(folder, prefabId + "_icon.png");
                // The initial value keeps failure definitely assigned when the null check
                // short-circuits and BakeOne is not called.
                string failure = "Icon bake did not complete.";
                // Unity's overloaded null check also reports a prefab destroyed during the two
                // waits as null, and the warning below names that case.
                bool ok = prefab != null && BakeOne(prefab, output, out failure);
                if (ok)
                    ModLog.Info(
                        "[PrefabIconBaker] PASS " + prefabId + " -> " + output);
                else
                    ModLog.Warning(
                        "[PrefabIconBaker] FAIL " + prefabId + ": "
                        + (prefab == null
                            ? "Prefab destroyed during bake."
                            : failure));
            }
            catch (Exception e)
            {
                ModLog.Warning("[PrefabIconBaker] FAIL " + prefabId + ": " + e);
            }
            finally
            {
                // Cleared on success, on failure and on exception alike.
                _running = false;
            }
        }

        /// <summary>Clears the running and once-per-load guards.</summary>
        internal static void Reset()
        {
            // After Reset, TryStart can launch another batch in the same session.
            _running = false;
            _autoStarted = false;
        }

        /// <summary>
        /// Bakes every catalog definition, one per frame, counts each outcome and writes three
        /// report files at the end. An error reading the catalog or writing the reports lands in
        /// fatal, and the summary is then replaced with a FATAL one. Per-item exceptions are
        /// recorded in the manifest and the loop continues.
        /// </summary>
        private static IEnumerator GenerateAllCoroutine(ObjectDB db)
        {
            // Let all other plugins, dynamic recipes and ObjectDB refreshes finish first.
            yield return null;
            yield return new WaitForEndOfFrame();

            // The output folder and report paths are fixed before the loop; the PNG files share
            // the folder with the reports.
            string outputRoot = OutputDirectory;
            Directory.CreateDirectory(outputRoot);
            string manifestPath = Path.Combine(outputRoot, "BAKE_MANIFEST.tsv");
            string statusMapPath = Path.Combine(outputRoot, "STATUS_ICON_MAP.tsv");
            string summaryPath = Path.Combine(outputRoot, "BAKE_SUMMARY.txt");

            var manifest = new StringBuilder(32 * 1024);
            // Manifest columns; Result is OK, MISSING_PREFAB, FAILED_INVALID_DEFINITION, FAILED:
            // <reason> or FAILED_EXCEPTION: <reason>.
            manifest.AppendLine("PrefabId\tKind\tTemplateId\tResult\tFile");
            var statusMap = new StringBuilder(16 * 1024);
            // One row per successfully baked product, pairing SE_Alchemy_<PrefabId> with that
            // product's icon file.
            statusMap.AppendLine("StatusEffect\tProductPrefabId\tIconFile");

            int expected = 0;
            int baked = 0;
            int missingPrefab = 0;
            int failed = 0;
            int statusMappings = 0;
            // Set when reading the catalog or writing the reports throws. A non-null value skips
            // the loop or the normal summary and triggers the FATAL summary.
            Exception fatal = null;

            try
            {
                AlchemyGeneratedItemDefinition[] definitions;
                try
                {
                    definitions = AlchemyGeneratedPrefabCatalog.Definitions;
                    // A null catalog gives an expected count of 0, so the loop does not run and
                    // the summary reports FAIL, since success needs more than 0.
                    expected = definitions != null ? definitions.Length : 0;
                    ModLog.Info("[AlchemyIconBaker] Starting full PNG bake. expected="
                                + expected + ", output=" + outputRoot);
                }
                catch (Exception e)
                {
                    fatal = e;
                    definitions = null;
                }

                if (fatal == null)
                {
                    for (int i = 0; i < expected; i++)
                    {
                        AlchemyGeneratedItemDefinition definition = definitions[i];
                        // Null definitions and empty IDs get an empty file name and are recorded
                        // as invalid instead of being looked up.
                        string prefabId = definition != null ? definition.PrefabId : string.Empty;
                        string fileName = !string.IsNullOrEmpty(prefabId)
                            ? prefabId + "_icon.png" : string.Empty;
                        try
                        {
                            if (definition == null || string.IsNullOrEmpty(prefabId))
                            {
                                failed++;
                                manifest.AppendLine("<null>\tUnknown\t<null>\tFAILED_INVALID_DEFINITION\t");
                            }
                            else
                            {
                                string outputPath = Path.Combine(outputRoot, fileName);
                                // Only ObjectDB item prefabs count here. Unlike the single bake,
                                // ZNetScene is not consulted, so a non-item prefab is recorded as
                                // MISSING_PREFAB.
                                GameObject sourcePrefab = db != null
                                    ? db.GetItemPrefab(prefabId) : null;
                                if (sourcePrefab == null)
                                {
                                    missingPrefab++;
                                    manifest.Append(prefabId).Append('\t')
                                        .Append(definition.Kind).Append('\t')
                                        .Append(definition.TemplateId).Append("\tMISSING_PREFAB\t")
                                        .AppendLine(fileName);
                                }
                                else
                                {
                                    string failure;
                                    if (BakeOne(sourcePrefab, outputPath, out failure))
                                    {
                                        baked++;
                                        manifest.Append(prefabId).Append('\t')
                                            .Append(definition.Kind).Append('\t')
                                            .Append(definition.TemplateId).Append("\tOK\t")
                                            .AppendLine(fileName);
                                        // Status rows are added only for products whose icon just
                                        // baked, so STATUS_ICON_MAP.tsv lists only files this run
                                        // produced.
                                        if (definition.IsProduct)
                                        {
                                            statusMap.Append("SE_Alchemy_").Append(prefabId).Append('\t')
                                                .Append(prefabId).Append('\t')
                                                .AppendLine(fileName);
                                            statusMappings++;
                                        }
                                    }
                                    else
                                    {
                                        failed++;
                                        // The reason text goes through SanitizeTsv so that tabs or
                                        // newlines in an exception message cannot split the row
                                        // into extra columns or lines.
                                        manifest.Append(prefabId).Append('\t')
                                            .Append(definition.Kind).Append('\t')
                                            .Append(definition.TemplateId).Append("\tFAILED: ")
                                            .Append(SanitizeTsv(failure)).Append('\t')
                                            .AppendLine(fileName);
                                        ModLog.Warning("[AlchemyIconBaker] Failed for " + prefabId + ": " + failure);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            failed++;
                            // The catch rebuilds each column from what is known, because the
                            // exception may have been thrown before or after the definition was
                            // checked.
                            string safeId = !string.IsNullOrEmpty(prefabId) ? prefabId : "<null>";
                            string safeKind = definition != null
                                ? definition.Kind.ToString() : "Unknown";
                            string safeTemplate = definition != null ? definition.TemplateId : "<null>";
                            manifest.Append(safeId).Append('\t')
                                .Append(safeKind).Append('\t')
                                .Append(safeTemplate).Append("\tFAILED_EXCEPTION: ")
                                .Append(SanitizeTsv(e.GetType().Name + ": " + (e.Message ?? string.Empty))).Append('\t')
                                .AppendLine(fileName);
                            ModLog.Warning("[AlchemyIconBaker] Exception for " + safeId + ": " + e);
                        }

                        // Progress is logged every 25 items and on the last one; with 60
                        // definitions that happens after items 25, 50 and 60.
                        if ((i + 1) % 25 == 0 || i + 1 == expected)
                            ModLog.Info("[AlchemyIconBaker] Progress " + (i + 1) + "/" + expected
                                        + "; baked=" + baked + ", missing=" + missingPrefab + ", failed=" + failed + '.');
                        // Yields after every item, including failed ones, so there is one render
                        // per frame instead of the whole catalog in one frame.
                        yield return null;
                    }

                    try
                    {
                        // UTF-8 without a byte-order mark, so each file begins directly with its
                        // text, for example the 'PrefabId' header.
                        var utf8 = new UTF8Encoding(false);
                        File.WriteAllText(manifestPath, manifest.ToString(), utf8);
                        File.WriteAllText(statusMapPath, statusMap.ToString(), utf8);
                        // PASS needs at least one definition with every one baked; a single
                        // missing prefab or failed item makes the run FAIL.
                        bool success = expected > 0 && baked == expected
                                       && missingPrefab == 0 && failed == 0;
                        var summary = new StringBuilder(1024);
                        summary.AppendLine("NORLAZO Alchemy icon bake");
                        summary.AppendLine("Expected generated item icons: " + expected);
                        summary.AppendLine("Baked PNG: " + baked);
                        summary.AppendLine("Missing generated prefab: " + missingPrefab);
                        summary.AppendLine("Failed render/write: " + failed);
                        summary.AppendLine("Generated StatusEffect -> item icon mappings: " + statusMappings);
                        summary.AppendLine("Result: " + (success ? "PASS" : "FAIL"));
                        summary.AppendLine("Output: " + outputRoot);
                        summary.AppendLine();
                        summary.AppendLine("Import every <PrefabId>_icon.png into the NORLAZO AssetBundle as Sprite (2D and UI). The runtime loader resolves exactly that filename convention.");
                        summary.AppendLine("Do not author duplicate status sprites: SE_Alchemy_<PrefabId> reuses the corresponding final product icon; see STATUS_ICON_MAP.tsv.");
                        File.WriteAllText(summaryPath, summary.ToString(), utf8);
                        // The manifest is already written at this point, so the path named in the
                        // FAIL warning exists.
                        if (success)
                            ModLog.Info("[AlchemyIconBaker] PASS. baked=" + baked + '/' + expected
                                        + ", statusMappings=" + statusMappings + ", output=" + outputRoot);
                        else
                            ModLog.Warning("[AlchemyIconBaker] FAIL. expected=" + expected
                                           + ", baked=" + baked + ", missingPrefab=" + missingPrefab
                                           + ", failed=" + failed + ". See " + manifestPath);
                    }
                    catch (Exception e)
                    {
                        fatal = e;
                    }
                }

                if (fatal != null)
                {
                    // Fatal path: logs the error and overwrites the summary with a short FATAL
                    // text. A failure of that write is swallowed because nothing else is left to
                    // report it.
                    ModLog.Error("[AlchemyIconBaker] Fatal bake failure: " + fatal);
                    try
                    {
                        File.WriteAllText(summaryPath,
                            "NORLAZO Alchemy icon bake\r\n"
                            + "Result: FATAL\r\n" + fatal + "\r\n",
                            new UTF8Encoding(false));
                    }
                    catch { }
                }
            }
            finally
            {
                // Runs when the loop finishes or an exception escapes, and releases the guard for
                // the next bake.
                _running = false;
            }
        }

        /// <summary>
        /// Renders one prefab to a PNG at outputPath and returns true, or returns false with
        /// 'ExceptionType: message' in failure. Every created object is held in a local so the
        /// finally block can destroy it whichever step threw. RenderTexture.active is restored to
        /// the value it had on entry.
        /// </summary>
        private static bool BakeOne(GameObject sourcePrefab, string outputPath, out string failure)
        {
            failure = string.Empty;
            GameObject tempRoot = null;
            GameObject cameraObject = null;
            GameObject keyLightObject = null;
            GameObject fillLightObject = null;
            GameObject preparedLightObject = null;
            GameObject badgeCanvas = null;
            RenderTexture renderTexture = null;
            Texture2D texture = null;
            GameObject preview = null;
            // Captured before anything changes, so the finally block can restore the global render
            // target that other rendering relies on.
            RenderTexture previousActive = RenderTexture.active;

            try
            {
                tempRoot = new GameObject("_NORLAZO_AlchemyIconBakeStage");
                // HideAndDontSave keeps the stage out of the hierarchy view and out of scene
                // saves.
                tempRoot.hideFlags = HideFlags.HideAndDontSave;
                // The root must stay inactive while the clone is created. An active
                // prefab clone that is nested under an active stage root emits
                // Awake before we get a chance to hide/clear gameplay components.
                tempRoot.transform.position = Vector3.zero;
                tempRoot.SetActive(false);

                // Clones only the subtree named 'visual' when one exists, so the rest of the
                // prefab stays out of the preview.
                GameObject presentationSource = FindPresentationSource(sourcePrefab);
                if (presentationSource == null)
                    throw new InvalidOperationException("Alchemy presentation subtree is missing.");
                preview = UnityEngine.Object.Instantiate(presentationSource, tempRoot.transform);
                preview.name = sourcePrefab.name + "_IconPreview";
                // Turns on the clone's own active flag while the stage root is still inactive, so
                // the clone stays inactive in the hierarchy until its components are stripped.
                preview.SetActive(true);
                // Runs before the stage is activated, and DestroyImmediate removes the components
                // at once, so none of them can run Awake or OnEnable on the clone.
                DisableGameplayComponents(preview);
                SetLayerRecursive(preview, PreviewLayer);

                // Searches with includeInactive true because the clone is still inactive in the
                // hierarchy at this point.
                AlchemyVisualTemplate visual = preview.GetComponentInChildren<AlchemyVisualTemplate>(true);
                AlchemyGeneratedItemDefinition visualDefinition;
                // Catalog membership is keyed by the source prefab's name. Prefabs outside the
                // catalog skip the two checks below and render as cloned.
                bool generatedVisual =
                    AlchemyGeneratedPrefabCatalog.TryGet(sourcePrefab.name, out visualDefinition);
                if (generatedVisual && visual == null)
                    throw new InvalidOperationException("Generated Alchemy visual lacks AlchemyVisualTemplate.");
                if (generatedVisual
                    && !AlchemyGeneratedPrefabFactory.ReapplyGeneratedVisualState(
                        preview,
                        sourcePrefab.name))
                {
                    throw new InvalidOperationException(
                        "Generated Alchemy visual color state could not be reapplied.");
                }
                // Products get the straight-on camera and the template's preview transform.
                // Everything else gets the three-quarter camera, the extra point light and one
                // retry.
                bool finalProduct = generatedVisual && visualDefinition != null
                                    && visualDefinition.IsProduct;
                if (visual != null)
                    ConfigurePreviewTransform(preview.transform, visual, finalProduct);

                cameraObject = new GameObject("Camera");
                cameraObject.transform.SetParent(tempRoot.transform, false);
                cameraObject.layer = PreviewLayer;
                Camera camera = cameraObject.AddComponent<Camera>();
                // The solid clear colour has zero alpha, so empty areas stay transparent; the
                // validator relies on that to detect an empty render.
                camera.clearFlags = CameraClearFlags.SolidColor;
                camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
                camera.orthographic = true;
                camera.nearClipPlane = 0.01f;
                camera.farClipPlane = 100f;
                camera.allowHDR = false;
                camera.allowMSAA = true;
                // Render only the isolated preview layer.
                camera.cullingMask = int.MinValue;

                keyLightObject = new GameObject("KeyLight");
                keyLightObject.transform.SetParent(tempRoot.transform, false);
                keyLightObject.layer = PreviewLayer;
                Light keyLight = keyLightObject.AddComponent<Light>();
                keyLight.type = LightType.Directional;
                keyLight.intensity = 1.15f;
                // This light and the fill light are directional and limited to the preview layer,
                // so they light only the clone; the key light is the stronger of the two (1.15
                // versus 0.45).
                keyLight.cullingMask = int.MinValue;
                keyLight.transform.rotation = Quaternion.Euler(40f, -35f, 0f);

                fillLightObject = new GameObject("FillLight");
                fillLightObject.transform.SetParent(tempRoot.transform, false);
                fillLightObject.layer = PreviewLayer;
                Light fillLight = fillLightObject.AddComponent<Light>();
                fillLight.type = LightType.Directional;
                fillLight.intensity = 0.45f;
                fillLight.cullingMask = int.MinValue;
                fillLight.transform.rotation = Quaternion.Euler(320f, 145f, 0f);

                // Activating the root makes the clone, camera and lights active together; the
                // bounds are measured only after this.
                tempRoot.SetActive(true);
                Bounds bounds = CalculateBounds(preview);
                // Zero-size bounds mean CalculateBounds found no enabled renderer, so there is
                // nothing to frame.
                if (bounds.size.sqrMagnitude <= 0.000001f)
                    throw new InvalidOperationException("No enabled renderer bounds found.");
                float extent = Mathf.Max(bounds.extents.x, Mathf.Max(bounds.extents.y, bounds.extents.z));
                float iconScale = visual != null ? visual.IconScale : 1f;
                // The view's half-height is the largest extent times a margin (1.18 for products,
                // 1.28 otherwise), divided by IconScale floored at 0.25, with a result of at least
                // 0.05. Extent 0.5 and scale 1 give 0.64 for a non-product; a scale of 0.1 is
                // treated as 0.25, giving 2.56.
                camera.orthographicSize = Mathf.Max(0.05f, extent * (finalProduct ? 1.18f : 1.28f) / Mathf.Max(0.25f, iconScale));
                ConfigurePreviewCamera(camera, bounds, extent, finalProduct);

                // An extra point light sits at the camera for non-products. Its range is seven
                // times the extent with a floor of 2.5, so an extent of 0.5 gives 3.5.
                if (!finalProduct)
                {
                    preparedLightObject = new GameObject("PreparedPreviewLight");
                    preparedLightObject.transform.SetParent(tempRoot.transform, false);
                    preparedLightObject.layer = PreviewLayer;
                    preparedLightObject.transform.position = camera.transform.position;
                    Light preparedLight = preparedLightObject.AddComponent<Light>();
                    preparedLight.type = LightType.Point;
                    preparedLight.intensity = 1.55f;
                    preparedLight.range = Mathf.Max(2.5f, extent * 7f);
                    preparedLight.cullingMask = int.MinValue;
                }

                // 24-bit depth buffer and 4x MSAA; camera.Render draws into this texture and
                // ReadPixels reads it back.
                renderTexture = new RenderTexture(IconSize, IconSize, 24, RenderTextureFormat.ARGB32);
                renderTexture.name = sourcePrefab.name + "_IconBakeRT";
                renderTexture.antiAliasing = 4;
                renderTexture.Create();
                camera.targetTexture = renderTexture;

                // The badge is an overlay drawn by the same camera; it is moved onto the preview
                // layer so the culling mask includes it.
                if (visual != null && visual.CategoryBadge != null)
                {
                    badgeCanvas = CreateBadgeCanvas(camera, visual.CategoryBadge,
                        visual.BadgeSizeFraction, visual.BadgeMarginFraction);
                    if (badgeCanvas != null)
                    {
                        badgeCanvas.transform.SetParent(tempRoot.transform, false);
                        SetLayerRecursive(badgeCanvas, PreviewLayer);
                    }
                }

                camera.Render();
                // ReadPixels copies from RenderTexture.active, so the render target must be made
                // active between Render and the read.
                RenderTexture.active = renderTexture;
                texture = new Texture2D(IconSize, IconSize, TextureFormat.RGBA32, false, false);
                texture.name = sourcePrefab.name + "_IconBakeTexture";
                // Copies the full 256x256 area into the CPU-side texture at offset 0,0.
                texture.ReadPixels(new Rect(0, 0, IconSize, IconSize), 0, 0, false);
                // Applied without mipmaps and kept readable, so GetPixels32 in the validator can
                // still read the pixels.
                texture.Apply(updateMipmaps: false, makeNoLongerReadable: false);

                string validationFailure;
                bool validTexture = ValidateRenderedTexture(texture, out validationFailure);
                // Only non-products get a second attempt. The camera moves to the mirrored side (x
                // negated in the view direction), the point light follows it, and the same texture
                // is read and validated again. preparedLightObject exists here because every
                // non-product creates it.
                if (!validTexture && !finalProduct)
                {
                    float previewDistance = Mathf.Max(1f, extent * CameraDistanceMultiplier);
                    Vector3 fallbackDirection = new Vector3(-1f, 0.72f, -1f).normalized;
                    camera.transform.position = bounds.center + fallbackDirection * previewDistance;
                    camera.transform.rotation = Quaternion.LookRotation(
                        bounds.center - camera.transform.position, Vector3.up);
                    preparedLightObject.transform.position = camera.transform.position;
                    camera.Render();
                    RenderTexture.active = renderTexture;
                    texture.ReadPixels(new Rect(0, 0, IconSize, IconSize), 0, 0, false);
                    texture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
                    validTexture = ValidateRenderedTexture(texture, out validationFailure);
                }
                // A product that fails, or a non-product that fails twice, ends here with the
                // validator's message as the failure text.
                if (!validTexture)
                    throw new InvalidOperationException(validationFailure);

                byte[] png = EncodePngThroughUnity(texture);
                if (png == null || png.Length == 0)
                    throw new InvalidOperationException("ImageConversion.EncodeToPNG returned no data.");

                // Makes sure the target folder exists even when the caller did not create it.
                string directory = Path.GetDirectoryName(outputPath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.WriteAllBytes(outputPath, png);
                // Checks that the written file exists and is non-empty before reporting success.
                var info = new FileInfo(outputPath);
                if (!info.Exists || info.Length <= 0L)
                    throw new IOException("PNG file was not written correctly: " + outputPath);
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the try block becomes the failure string in the same 'Type:
                // message' form the manifest records.
                failure = e.GetType().Name + ": " + (e.Message ?? string.Empty);
                return false;
            }
            finally
            {
                // Restores the previous render target first, then releases the render texture's
                // buffer and destroys each tracked object; Object.Destroy takes effect at the end
                // of the frame.
                RenderTexture.active = previousActive;
                if (renderTexture != null)
                {
                    renderTexture.Release();
                    UnityEngine.Object.Destroy(renderTexture);
                }
                if (texture != null) UnityEngine.Object.Destroy(texture);
                if (badgeCanvas != null) UnityEngine.Object.Destroy(badgeCanvas);
                if (preview != null) UnityEngine.Object.Destroy(preview);
                if (cameraObject != null) UnityEngine.Object.Destroy(cameraObject);
                if (keyLightObject != null) UnityEngine.Object.Destroy(keyLightObject);
                if (fillLightObject != null) UnityEngine.Object.Destroy(fillLightObject);
                if (preparedLightObject != null) UnityEngine.Object.Destroy(preparedLightObject);
                if (tempRoot != null) UnityEngine.Object.Destroy(tempRoot);
            }
        }

        /// <summary>
        /// Returns the first node named 'visual', matched case-insensitively and depth-first with
        /// the root included, or the whole prefab when there is none; returns null only for a null
        /// prefab.
        /// </summary>
        private static GameObject FindPresentationSource(GameObject sourcePrefab)
        {
            if (sourcePrefab == null) return null;
            Transform visual = FindChildRecursive(sourcePrefab.transform, "visual");
            return visual != null ? visual.gameObject : sourcePrefab;
        }

        /// <summary>
        /// Pre-order search: a node is tested before its children, and the first match in child
        /// order wins.
        /// </summary>
        private static Transform FindChildRecursive(Transform root, string name)
        {
            if (root == null || string.IsNullOrEmpty(name)) return null;
            if (string.Equals(root.name, name, StringComparison.OrdinalIgnoreCase)) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform found = FindChildRecursive(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Removes every MonoBehaviour except AlchemyVisualTemplate, then every Rigidbody and
        /// Collider, including those on inactive children. The template is kept because BakeOne
        /// reads its icon settings after stripping.
        /// </summary>
        private static void DisableGameplayComponents(GameObject root)
        {
            MonoBehaviour[] behaviours = root.GetComponentsInChildren<MonoBehaviour>(true);
            // Each array is gathered once and walked from the end; entries that are already
            // destroyed compare equal to null and are skipped.
            for (int i = behaviours.Length - 1; i >= 0; i--)
            {
                MonoBehaviour behaviour = behaviours[i];
                if (behaviour == null || behaviour is AlchemyVisualTemplate) continue;
                UnityEngine.Object.DestroyImmediate(behaviour);
            }
            Rigidbody[] rigidbodies = root.GetComponentsInChildren<Rigidbody>(true);
            for (int i = rigidbodies.Length - 1; i >= 0; i--)
                if (rigidbodies[i] != null) UnityEngine.Object.DestroyImmediate(rigidbodies[i]);
            Collider[] colliders = root.GetComponentsInChildren<Collider>(true);
            for (int i = colliders.Length - 1; i >= 0; i--)
                if (colliders[i] != null) UnityEngine.Object.DestroyImmediate(colliders[i]);
        }

        /// <summary>
        /// Products take the template's preview pose and then turn an extra DefaultThreeQuarterYaw
        /// around the local Y axis; other items keep their pose and are shifted by IconWorldOffset.
        /// </summary>
        private static void ConfigurePreviewTransform(
            Transform target,
            AlchemyVisualTemplate visual,
            bool finalProduct)
        {
            if (target == null || visual == null) return;
            if (finalProduct)
            {
                visual.ApplyIconPreviewTransform(target);
                Vector3 euler = target.localEulerAngles;
                // Added to Y after the template's pose is applied, so the yaw stacks on whatever
                // rotation the template set.
                euler.y += AlchemyVisualTemplate.DefaultThreeQuarterYaw;
                target.localRotation = Quaternion.Euler(euler);
            }
            else
            {
                target.localPosition += visual.IconWorldOffset;
            }
        }

        private static void ConfigurePreviewCamera(
            Camera camera,
            Bounds bounds,
            float maxExtent,
            bool finalProduct)
        {
            if (camera == null) return;
            // Same distance rule as the fallback view in BakeOne: an extent of 0.3 gives 0.825,
            // which is floored to 1.
            float distance = Mathf.Max(1f, maxExtent * CameraDistanceMultiplier);
            if (finalProduct)
            {
                // Straight-on camera with no rotation.
                camera.transform.position = bounds.center + new Vector3(0f, 0f, -distance);
                // Identity rotation looks along +Z, so a camera at -distance on Z faces the bounds
                // centre head-on.
                camera.transform.rotation = Quaternion.identity;
            }
            else
            {
                // Normalised, (1, 0.72, -1) is about (0.63, 0.45, -0.63): front-right and above
                // the model, then turned to look at the centre.
                Vector3 direction = new Vector3(1f, 0.72f, -1f).normalized;
                camera.transform.position = bounds.center + direction * distance;
                camera.transform.rotation = Quaternion.LookRotation(
                    bounds.center - camera.transform.position, Vector3.up);
            }
        }

        /// <summary>
        /// Rejects a render that is almost empty or almost all black. A pixel counts as visible at
        /// alpha 12 or more, and as meaningful if it is visible and any of its channels exceeds 10.
        /// </summary>
        private static bool ValidateRenderedTexture(Texture2D texture, out string failure)
        {
            failure = string.Empty;
            if (texture == null)
            {
                failure = "Rendered icon texture is null.";
                return false;
            }

            Color32[] pixels = texture.GetPixels32();
            int visible = 0;
            int meaningful = 0;
            foreach (Color32 pixel in pixels)
            {
                if (pixel.a < 12) continue;
                visible++;
                bool nearBlack = pixel.r <= 10 && pixel.g <= 10 && pixel.b <= 10;
                if (!nearBlack) meaningful++;
            }

            // For 65536 pixels the thresholds are 131 visible (65536/500) and 65 meaningful
            // (65536/1000); the floors of 32 and 16 matter only for smaller textures.
            int minimumVisible = Mathf.Max(32, pixels.Length / 500);
            int minimumMeaningful = Mathf.Max(16, pixels.Length / 1000);
            if (visible < minimumVisible)
            {
                failure = "Rendered icon is effectively transparent/empty (visiblePixels=" + visible + ").";
                return false;
            }
            if (meaningful < minimumMeaningful)
            {
                failure = "Rendered icon is effectively black (meaningfulPixels="
                          + meaningful + ", visiblePixels=" + visible + ").";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Union of the world bounds of every enabled renderer, active or not. Seeding from the
        /// first renderer keeps the root position out of the union. With no enabled renderer it
        /// returns a zero-size box at the root, which BakeOne rejects.
        /// </summary>
        private static Bounds CalculateBounds(GameObject root)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            Bounds result = new Bounds(root.transform.position, Vector3.zero);
            bool hasBounds = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled) continue;
                if (!hasBounds)
                {
                    result = renderer.bounds;
                    hasBounds = true;
                }
                else
                {
                    result.Encapsulate(renderer.bounds);
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the layer to the root and to every descendant.
        /// </summary>
        private static void SetLayerRecursive(GameObject root, int layer)
        {
            if (root == null) return;
            root.layer = layer;
            Transform transform = root.transform;
            for (int i = 0; i < transform.childCount; i++)
                SetLayerRecursive(transform.GetChild(i).gameObject, layer);
        }

        /// <summary>
        /// Builds a screen-space-camera canvas that shows badge in the bottom-right corner of the
        /// icon; the caller parents it under the stage and sets its layer.
        /// </summary>
        private static GameObject CreateBadgeCanvas(
            Camera camera,
            Sprite badge,
            float sizeFraction,
            float marginFraction)
        {
            var canvasObject = new GameObject("BadgeCanvas");
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            // The plane sits just beyond the camera's 0.01 near clip, which keeps the badge in
            // front of the model; the high sorting order puts it above other canvases.
            canvas.planeDistance = 0.02f;
            canvas.sortingOrder = 32760;
            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            // Constant pixel size at scale 1 makes one canvas unit equal one pixel of the
            // 256-pixel render texture.
            scaler.scaleFactor = 1f;

            var imageObject = new GameObject("CategoryBadge");
            imageObject.transform.SetParent(canvasObject.transform, false);
            Image image = imageObject.AddComponent<Image>();
            image.sprite = badge;
            image.color = Color.white;
            image.raycastTarget = false;
            image.preserveAspect = true;

            RectTransform rect = image.rectTransform;
            // Anchor the badge to the bottom-right corner.
            rect.anchorMin = new Vector2(1f, 0f);
            rect.anchorMax = new Vector2(1f, 0f);
            rect.pivot = new Vector2(1f, 0f);
            // Size and margin are fractions of IconSize, clamped to 0.02 to 0.40 and to 0 to 0.15.
            // Fractions 0.2 and 0.05 give a 51.2-pixel badge 12.8 pixels in from the right and
            // bottom edges; 0.6 is clamped to 0.40, or 102.4 pixels.
            float size = IconSize * Mathf.Clamp(sizeFraction, 0.02f, 0.40f);
            float margin = IconSize * Mathf.Clamp(marginFraction, 0f, 0.15f);
            rect.sizeDelta = new Vector2(size, size);
            rect.anchoredPosition = new Vector2(-margin, margin);
            return canvasObject;
        }

        /// <summary>
        /// Replaces tabs, carriage returns and line feeds with spaces so the text stays in one TSV
        /// cell; null or empty input yields an empty string.
        /// </summary>
        private static string SanitizeTsv(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
