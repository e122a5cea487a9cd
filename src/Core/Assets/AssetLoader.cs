/*
 * Opens one embedded AssetBundle, indexes its asset names by file name, and loads the prefabs,
 * status effects and sprites named in the static resource lists into AssetRegistry collections.
 * LoadAll drives everything in a fixed order: it clears all shared state, opens the bundle, builds
 * the path indexes, loads each category through LoadPrefabGroup or a dedicated loader, then drops
 * the bundle reference and the indexes. The static fields carry state between those steps, so the
 * loaders only work inside a LoadAll run, while _bundle and the indexes are filled. With full
 * diagnostics on, a Unity log listener ties Convex Mesh warnings to the prefab being loaded at
 * that moment and writes them, plus a collider inventory, to a report file. Declared prefabs that
 * cannot be found are classified and summarised, and with full diagnostics also written to a TSV
 * report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Brivovel.Core.Assets
{
    /// <summary>
    /// All loader state lives in static fields; each LoadAll call resets them before use, so
    /// results from an earlier run are discarded.
    /// </summary>
    internal static class AssetLoader
    {
        /// <summary>
        /// Resource name passed to AssetBundleRegistry.LoadEmbedded and echoed in the log lines;
        /// changing it changes which embedded bundle is opened.
        /// </summary>
        internal const string BundleName = "brivovelnature";
        /// <summary>
        /// One record of a declared prefab ID that could not be resolved to a bundle path, kept for
        /// the end-of-load summary, CountMissingDeclared and the TSV report; its fields are
        /// readonly once built.
        /// </summary>
        private sealed class MissingDeclaredPrefabEntry
        {
            internal readonly string PrefabId;
            internal readonly string Category;
            internal readonly AssetReleaseClass ReleaseClass;

            internal MissingDeclaredPrefabEntry(string prefabId, string category)
            {
                // Nulls are stored as empty strings, so the report columns and the classification
                // never receive null.
                PrefabId = prefabId ?? string.Empty;
                Category = category ?? string.Empty;
                // The release class is computed once here from the normalised values, so
                // CountMissingDeclared and the report read a fixed value instead of classifying
                // again.
                ReleaseClass = AssetReleasePolicyService.ClassifyDeclaredMissing(PrefabId, Category);
            }
        }


        /// <summary>
        /// Maps a prefab file name without extension, ignoring case, to its full bundle path.
        /// Example: 'assets/x/Sword.prefab' is stored under 'Sword', and 'sword' finds it too.
        /// Filled by BuildAssetIndex and cleared at the end of LoadAll, so lookups only succeed
        /// during a run.
        /// </summary>
        private static readonly Dictionary<string, string> PrefabPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// .asset files keyed by name without extension; only LoadStatusAssets reads it.
        /// </summary>
        private static readonly Dictionary<string, string> AssetPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Image files keyed by file name including the extension, so callers look up
        /// 'Name_icon.png', not 'Name'.
        /// </summary>
        private static readonly Dictionary<string, string> SpritePaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Root names of prefabs accepted so far across every declared group and the potion effect
        /// scan, compared case-sensitively; a name is accepted only once per run, by whichever list
        /// reaches it first.
        /// </summary>
        private static readonly HashSet<string> LoadedPrefabNames = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Signatures of Convex Mesh warnings already written, so each distinct warning is reported
        /// once per run.
        /// </summary>
        private static readonly HashSet<string> CapturedAssetLoadWarnings = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Declared prefab IDs for which a Convex Mesh warning arrived during their load;
        /// LoadPrefabGroup checks it right after LoadAsset to decide whether to append a collider
        /// inventory.
        /// </summary>
        private static readonly HashSet<string> PrefabsWithConvexWarnings = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Missing declared prefabs in the order they were found; MissingDeclaredPrefabKeys keeps
        /// ID plus category pairs unique here.
        /// </summary>
        private static readonly List<MissingDeclaredPrefabEntry> MissingDeclaredPrefabs = new List<MissingDeclaredPrefabEntry>();

        /// <summary>
        /// Keys of the form 'id|category' already recorded; the same ID under another category is
        /// recorded as a separate entry.
        /// </summary>
        private static readonly HashSet<string> MissingDeclaredPrefabKeys = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Bundle opened for the current run; LoadAll sets it to null at the end, so the loaders
        /// here must only run while it is set.
        /// </summary>
        private static AssetBundle _bundle;
        /// <summary>
        /// Number of duplicate prefab keys settled by the legacy-pair rule in AddIndexedPath during
        /// the last index build.
        /// </summary>
        private static int _resolvedLegacyPaths;
        /// <summary>
        /// Guards the Unity log subscription so the handler is added and removed at most once.
        /// </summary>
        private static bool _assetWarningCaptureInstalled;
        /// <summary>
        /// Identity of the asset currently inside a tracked LoadAsset call, read by the Unity log
        /// handler to attribute a warning. These three fields are set just before and cleared in a
        /// finally block just after each tracked call, so warnings outside those windows are tagged
        /// '&lt;unknown&gt;'.
        /// </summary>
        private static string _currentLoadingPrefabId;
        private static string _currentLoadingAssetPath;
        private static string _currentLoadingCategory;

        /// <summary>
        /// Returns false only when the embedded bundle cannot be opened; otherwise true, even when
        /// many declared assets were missing. The path indexes must exist before any group loads,
        /// item lists must be complete before linked status effects are harvested, and the bundle
        /// and indexes are released only after the last sprite load.
        /// </summary>
        internal static bool LoadAll()
        {
            // Stopwatch for the whole run, logged as the TOTAL line at the end.
            System.Diagnostics.Stopwatch total = Core.Diagnostics.StartupProfiler.Start();
            // Every registry, index and diagnostic set is emptied first, so a repeated call starts
            // from scratch and no prefab from an earlier run counts as already loaded.
            AssetRegistry.Reset();
            LoadedPrefabNames.Clear();
            CapturedAssetLoadWarnings.Clear();
            PrefabsWithConvexWarnings.Clear();
            MissingDeclaredPrefabs.Clear();
            MissingDeclaredPrefabKeys.Clear();
            PrefabPaths.Clear();
            AssetPaths.Clear();
            SpritePaths.Clear();
            // Resets the shader timing that is logged after step 9, so that figure covers this
            // run.
            ShaderReplacment.ResetRegistrationTiming();

            System.Diagnostics.Stopwatch stage = Core.Diagnostics.StartupProfiler.Start();
            // A null result is logged after the stage timing below and ends the run with false.
            _bundle = AssetBundleRegistry.LoadEmbedded(BundleName);
            Fletcher.FletcherAssets.Load(_bundle);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 1/10 Embedded bundle open (buffer=" + 128U + " KiB)", stage);
            // No capture handler is installed yet at this point, so returning early leaves nothing
            // subscribed.
            if (_bundle == null)
            {
                Core.Diagnostics.ModLog.Error("RalneZo: NORLAZO AssetBundle could not be loaded: " + BundleName);
                return false;
            }

            // Capture starts after the bundle opens and before any LoadAsset call, so Convex Mesh
            // warnings raised while prefabs load can be correlated; it does nothing unless full
            // diagnostics are on.
            BeginAssetWarningCapture();

            // Reset before the index build because AddIndexedPath increments it.
            _resolvedLegacyPaths = 0;
            stage = Core.Diagnostics.StartupProfiler.Start();
            BuildAssetIndex();
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 2/10 Build asset-path index", stage);
            // Logged only when the legacy-pair rule settled at least one duplicate.
            if (_resolvedLegacyPaths > 0)
                Core.Diagnostics.ModLog.DiagnosticInfo("Assets", "RalneZo: selected canonical Nature paths over " + _resolvedLegacyPaths + " legacy asset copies.");

            // Status effect names shared by item harvesting and LoadStatusAssets, so an effect
            // linked from an item and also listed as an asset is registered once.
            HashSet<string> loadedStatusNames = new HashSet<string>(StringComparer.Ordinal);

            stage = Core.Diagnostics.StartupProfiler.Start();
            // Each item group loads with category 'Items/<name>' and no ZNetView requirement. A
            // name already taken by an earlier group is skipped, so the order of these calls
            // decides which list keeps a shared name.
            LoadItemGroup(ArmorList.Names, "Armor", AssetRegistry.ArmorItems);
            LoadItemGroup(WeaponList.Names, "Weapons", AssetRegistry.WeaponItems);
            LoadItemGroup(ToolList.Names, "Tools", AssetRegistry.ToolItems);
            LoadItemGroup(FoodList.Names, "Food", AssetRegistry.FoodItems);
            LoadItemGroup(PotionList.Names, "Potions", AssetRegistry.PotionItems);
            LoadItemGroup(ConsumableList.Names, "Consumables", AssetRegistry.ConsumableItems);
            LoadItemGroup(RawFoodList.Names, "RawFood", AssetRegistry.RawFoodItems);
            LoadItemGroup(RawConsumableList.Names, "RawConsumables", AssetRegistry.RawConsumableItems);
            LoadItemGroup(TrophyList.Names, "Trophies", AssetRegistry.TrophyItems);
            LoadItemGroup(MaterialList.Names, "Materials", AssetRegistry.MaterialItems);
            LoadItemGroup(MiscItemList.Names, "Misc", AssetRegistry.MiscItems);
            // Built after every item group so it is complete before linked status effects are read
            // from it.
            RebuildCombinedItems();
            HarvestLinkedItemStatusEffects(loadedStatusNames);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 3/10 Items + linked status discovery", stage);

            stage = Core.Diagnostics.StartupProfiler.Start();
            // Pieces, plants, vegetation and locations pass true, rejecting any prefab without
            // ZNetView; clutter, other and rooms accept such prefabs.
            LoadPrefabGroup(BuildPieceList.Names, "BuildPieces", AssetRegistry.BuildPieces, true);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 4/10 Build pieces", stage);
            stage = Core.Diagnostics.StartupProfiler.Start();
            LoadPrefabGroup(PlantList.Names, "Plants", AssetRegistry.Plants, true);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 5/10 Plants", stage);
            stage = Core.Diagnostics.StartupProfiler.Start();
            LoadPrefabGroup(VegetationList.Names, "Vegetation", AssetRegistry.Vegetation, true);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 6/10 Vegetation", stage);
            stage = Core.Diagnostics.StartupProfiler.Start();
            LoadPrefabGroup(ClutterList.Names, "Clutter", AssetRegistry.Clutter, false);
            LoadPrefabGroup(OtherList.Names, "Other", AssetRegistry.Other, false);
            // Runs after the declared Other list, so a declared entry with the same name was
            // already claimed and the pattern scan skips it.
            LoadAlchemyPotionEffects();
            LoadPrefabGroup(LocationList.Names, "Locations", AssetRegistry.Locations, true);
            LoadPrefabGroup(RoomList.Names, "Rooms", AssetRegistry.Rooms, false);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 7/10 Clutter + Other + Locations + Rooms", stage);

            // Templates are tracked in their own name set and neither read nor add to
            // LoadedPrefabNames, so a template may share a name with a prefab loaded above.
            LoadAlchemyVisualTemplates();

            stage = Core.Diagnostics.StartupProfiler.Start();
            // Runs after every prefab group, including the potion effects and templates, has been
            // filled.
            AssetRegistry.RebuildAllItemDropPrefabs();
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 8/10 Canonical ItemDrop union cache", stage);

            stage = Core.Diagnostics.StartupProfiler.Start();
            // Uses the name set filled by item harvesting, so linked effects already registered
            // are not added again.
            LoadStatusAssets(loadedStatusNames);
            LoadExplicitIcons();
            // Headless runs skip generated Alchemy icons, screens and minimap icons;
            // LoadExplicitIcons above still runs there and skips only the main menu logo.
            if (!Launch.IsHeadless())
            {
                LoadAlchemyGeneratedIcons();
                LoadScreens();
                LoadMinimapIcons();
            }
            // Written after every loader that can record a missing prefab, so the summary covers
            // items, prefab groups and templates.
            WriteMissingDeclaredPrefabReport();
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 9/10 Status assets + sprites", stage);
            Core.Diagnostics.StartupProfiler.LogMilliseconds("AssetLoader shader/material prefab scan (repairCandidateOptimization=" + ShaderReplacment.optimizeRepairCandidateTracking + ")", ShaderReplacment.GetRegistrationTimingMilliseconds());

            Core.Diagnostics.ModLog.DiagnosticInfo("Assets", "RalneZo: single AssetBundle load complete. Bundle=" + BundleName +
                ", indexedPrefabs=" + PrefabPaths.Count +
                ", items=" + AssetRegistry.Items.Count +
                ", itemDropUnion=" + AssetRegistry.AllItemDropPrefabs.Count +
                ", pieces=" + AssetRegistry.BuildPieces.Count +
                ", plants=" + AssetRegistry.Plants.Count +
                ", vegetation=" + AssetRegistry.Vegetation.Count +
                ", other=" + AssetRegistry.Other.Count +
                ", alchemyVisualTemplates=" + AssetRegistry.AlchemyVisualTemplates.Count +
                ", statusAssets=" + AssetRegistry.LoadedStatusEffects.Count + ".");

            stage = Core.Diagnostics.StartupProfiler.Start();
            // Only this class's bundle reference and indexes are dropped; the loaded prefabs,
            // sprites and status effects stay reachable through AssetRegistry.
            _bundle = null;
            PrefabPaths.Clear();
            AssetPaths.Clear();
            SpritePaths.Clear();
            Core.Diagnostics.StartupProfiler.Log("AssetLoader 10/10 Release bundle container", stage);
            Core.Diagnostics.StartupProfiler.Log("AssetLoader TOTAL", total);
            // Capture ends last so warnings from every load step were eligible;
            // StopDiagnosticCapture gives callers outside LoadAll the same teardown.
            EndAssetWarningCapture();
            return true;
        }

        /// <summary>
        /// Sorts every bundle asset name into one of three indexes by extension; names with any
        /// other extension are not indexed. Prefabs and .asset files are keyed without extension,
        /// sprites with it. Example: 'assets/custom/brivovelnature/icons/Foo_icon.png' lands in
        /// SpritePaths under 'Foo_icon.png'.
        /// </summary>
        private static void BuildAssetIndex()
        {
            string[] allAssetNames = _bundle.GetAllAssetNames();

            // A null name list leaves all three indexes empty, and every later lookup then misses.
            if (allAssetNames == null)
                return;

            for (int i = 0; i < allAssetNames.Length; i++)
            {
                string assetPath = allAssetNames[i];

                if (string.IsNullOrEmpty(assetPath))
                    continue;

                string extension = Path.GetExtension(assetPath);
                string fileName = Path.GetFileName(assetPath);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(assetPath);

                // Extension checks ignore case, so '.PREFAB' is indexed as a prefab too.
                if (string.Equals(extension, ".prefab", StringComparison.OrdinalIgnoreCase))
                    AddIndexedPath(PrefabPaths, fileNameWithoutExtension, assetPath, "prefab");
                else if (string.Equals(extension, ".asset", StringComparison.OrdinalIgnoreCase))
                    AddIndexedPath(AssetPaths, fileNameWithoutExtension, assetPath, "asset");
                else if (IsSpriteFile(extension))
                    AddIndexedPath(SpritePaths, fileName, assetPath, "sprite");
            }
        }

        /// <summary>
        /// First sighting of a key wins outright. On a collision a known legacy prefab pair keeps
        /// the brivovelnature path, and any other duplicate keeps the path that sorts first
        /// ignoring case, so the result does not depend on the order GetAllAssetNames returns.
        /// Example: existing 'assets/b/x.prefab' and candidate 'assets/a/x.prefab' compare below
        /// zero, so the candidate replaces it.
        /// </summary>
        private static void AddIndexedPath(Dictionary<string, string> index, string key, string candidatePath, string kind)
        {
            // Empty keys are dropped; a file named just '.prefab' yields an empty name without
            // extension.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(candidatePath))
                return;

            if (!index.TryGetValue(key, out string existingPath))
            {
                index[key] = candidatePath;
                return;
            }

            // The CDG/backup/original Valheim trees intentionally contain a handful of identical
            // asset paths. Prefering the unified namespace keeps one unambiguous runtime ID and
            // avoids replacing a released object with its predecessor.
            if (kind == "prefab" && IsKnownLegacyPair(existingPath, candidatePath))
            {
                // For a known legacy pair the path under the brivovelnature tree wins whichever
                // order they arrive in. The counter is raised even when the existing entry was
                // already the new path.
                if (candidatePath.StartsWith("assets/custom/brivovelnature/", StringComparison.OrdinalIgnoreCase))
                    index[key] = candidatePath;

                _resolvedLegacyPaths++;
                return;
            }

            // Unknown duplicate keys are rare after the Nature-first canonicalisation, but loading
            // the alphabetically first path deterministically avoids mixed, old/new assets.
            if (string.Compare(candidatePath, existingPath, StringComparison.OrdinalIgnoreCase) < 0)
            {
                index[key] = candidatePath;
                Core.Diagnostics.ModLog.Warning("RalneZo: duplicate " + kind + " ID '" + key + "' resolved in favor of " + candidatePath + " over " + existingPath + ".");
                return;
            }

            // The candidate sorts after or equal to the existing path, so the existing entry stays
            // and only a warning is logged.
            Core.Diagnostics.ModLog.Warning("RalneZo: duplicate " + kind + " ID '" + key + "' ignored: " + candidatePath + ". Using " + existingPath + ".");
        }

        /// <summary>
        /// This is a pair only when exactly one path lies in the brivovelnature tree and the other
        /// lies in one of the listed legacy trees. If both or neither path is in the new tree, it
        /// is treated as an ordinary duplicate.
        /// </summary>
        private static bool IsKnownLegacyPair(string first, string second)
        {
            bool firstNew = first.StartsWith("assets/custom/brivovelnature/", StringComparison.OrdinalIgnoreCase);
            bool secondNew = second.StartsWith("assets/custom/brivovelnature/", StringComparison.OrdinalIgnoreCase);
            if (firstNew == secondNew)
                return false;

            // Exactly one side is in the new tree here, so the other side is the one checked
            // against the fixed list of old trees, with prefixes compared ignoring case.
            string old = firstNew ? second : first;

            return old.StartsWith("assets/custom/backuparsenal/", StringComparison.OrdinalIgnoreCase)
                || old.StartsWith("assets/custom/brivovelfood/", StringComparison.OrdinalIgnoreCase)
                || old.StartsWith("assets/custom/brivovelarsenal/", StringComparison.OrdinalIgnoreCase)
                || old.StartsWith("assets/custom/containers/sfx/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes the extension with its leading dot as Path.GetExtension returns it and ignores
        /// case; only these five image types are indexed as sprites.
        /// </summary>
        private static bool IsSpriteFile(string extension)
        {
            return string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(extension, ".tga", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(extension, ".psd", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads one item list, then warns about every prefab in the target without an ItemDrop;
        /// such prefabs are still kept. The warning loop covers the whole target list, not only the
        /// prefabs this call added.
        /// </summary>
        private static void LoadItemGroup(IEnumerable<string> names, string category, List<GameObject> target)
        {
            LoadPrefabGroup(names, "Items/" + category, target, false);

            for (int i = 0; i < target.Count; i++)
            {
                GameObject prefab = target[i];

                if (prefab != null && prefab.GetComponent<ItemDrop>() == null)
                    Core.Diagnostics.ModLog.Warning("RalneZo: item asset has no ItemDrop component: " + prefab.name);
            }
        }

        /// <summary>
        /// For each declared name: trim, skip blanks and names already claimed, resolve the path
        /// directly or through the legacy compatibility service, load, check the root identity,
        /// claim the name, check ZNetView when required, apply shader replacement and append to
        /// target. Only a name that cannot be resolved is recorded as missing; every later failure
        /// just logs and skips.
        /// </summary>
        private static void LoadPrefabGroup(IEnumerable<string> names, string category, List<GameObject> target, bool requireZNetView)
        {
            if (names == null || target == null)
                return;

            foreach (string rawName in names)
            {
                // Null entries become empty and are skipped with blanks; trimming makes ' Sword '
                // and 'Sword' the same entry.
                string name = rawName != null ? rawName.Trim() : string.Empty;

                if (name.Length == 0)
                    continue;

                // This early check uses the declared name; the second check after identity
                // normalisation uses the root's actual name, which can differ when a legacy path
                // was chosen.
                if (LoadedPrefabNames.Contains(name))
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: duplicate resource-list entry skipped: " + name + " [" + category + "]");
                    continue;
                }

                string selectedAssetPath;
                string oldUnityName = null;
                // The direct case-insensitive lookup comes first; only on a miss does the
                // compatibility service try to map the name to an older asset, also returning the
                // old Unity name that NormalizeLoadedRoot receives.
                if (!PrefabPaths.TryGetValue(name, out selectedAssetPath))
                {
                    if (!PrefabIdCompatibilityService.TryResolveLegacyAssetPath(
                            name,
                            PrefabPaths,
                            out oldUnityName,
                            out selectedAssetPath))
                    {
                        RecordMissingDeclaredPrefab(name, category);
                        continue;
                    }
                }

                GameObject prefab = null;
                // Set immediately before LoadAsset so a Convex Mesh warning raised synchronously
                // inside the call is attributed to this prefab; the finally block clears them even
                // if LoadAsset throws.
                _currentLoadingPrefabId = name;
                _currentLoadingAssetPath = selectedAssetPath;
                _currentLoadingCategory = category;
                try
                {
                    prefab = _bundle.LoadAsset<GameObject>(selectedAssetPath);
                }
                finally
                {
                    _currentLoadingPrefabId = null;
                    _currentLoadingAssetPath = null;
                    _currentLoadingCategory = null;
                }

                if (prefab == null)
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: prefab path resolved but LoadAsset failed: " + name + " -> " + selectedAssetPath);
                    continue;
                }

                // The flag was set by the log handler during the LoadAsset above, so the inventory
                // is appended right after that prefab's warning entry in the report.
                if (PrefabsWithConvexWarnings.Contains(name))
                    AppendConvexColliderInventory(prefab, name, selectedAssetPath, category);

                // When the compatibility service reports a mismatch, the prefab is dropped and is
                // not recorded as missing. The name claimed next is read after this call returns.
                if (!PrefabIdCompatibilityService.NormalizeLoadedRoot(name, prefab, selectedAssetPath, oldUnityName))
                {
                    Core.Diagnostics.ModLog.Error("RalneZo: prefab identity mismatch; asset skipped. Declared='" + name + "', GameObject.name='" + prefab.name + "', path='" + selectedAssetPath + "'.");
                    continue;
                }

                // Add returns false when the name is already claimed, catching duplicates that
                // only appear after normalisation.
                if (!LoadedPrefabNames.Add(prefab.name))
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: duplicate resource-list entry skipped: " + prefab.name + " [" + category + "]");
                    continue;
                }

                if (requireZNetView && prefab.GetComponent<ZNetView>() == null)
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: prefab has no ZNetView and was skipped: " + prefab.name);
                    // The name is released again so a later list may still load a prefab with this
                    // name.
                    LoadedPrefabNames.Remove(prefab.name);
                    continue;
                }

                // Shader replacement runs only on accepted prefabs, right before they are added to
                // the registry list.
                ShaderReplacment.Replace(prefab);
                target.Add(prefab);
            }
        }

        /// <summary>
        /// Scans the whole prefab index instead of a declared list. A prefab is taken only when its
        /// name starts with one of the potion, flask or boss effect prefixes, its path contains
        /// '/other/' and also one of '/stat/', '/resist/', '/oil/' or '/boss-flask/', and no prefab
        /// with that name, ignoring case, is loaded yet. Example: 'vfx_Flask_Fire' at
        /// '.../other/oil/vfx_Flask_Fire.prefab' qualifies; the same name under '.../other/misc/'
        /// does not. Matches skip identity normalisation, the ZNetView check and missing-prefab
        /// recording.
        /// </summary>
        private static void LoadAlchemyPotionEffects()
        {
            int loaded = 0;
            // Dictionary enumeration order is not guaranteed, so the order in which these prefabs
            // join Other is not fixed.
            foreach (KeyValuePair<string, string> entry in PrefabPaths)
            {
                string assetName = entry.Key;
                string assetPath = entry.Value;
                if (string.IsNullOrEmpty(assetName) || string.IsNullOrEmpty(assetPath)
                    || (!assetName.StartsWith("sfx_Potion_", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("vfx_Potion_", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("fx_Potion_", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("sfx_Flask", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("vfx_Flask", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("fx_Flask", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("sfx_Boss", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("vfx_Boss", StringComparison.OrdinalIgnoreCase)
                        && !assetName.StartsWith("fx_Boss", StringComparison.OrdinalIgnoreCase))
                    || assetPath.IndexOf("/other/", StringComparison.OrdinalIgnoreCase) < 0
                    || (assetPath.IndexOf("/stat/", StringComparison.OrdinalIgnoreCase) < 0
                        && assetPath.IndexOf("/resist/", StringComparison.OrdinalIgnoreCase) < 0
                        && assetPath.IndexOf("/oil/", StringComparison.OrdinalIgnoreCase) < 0
                        && assetPath.IndexOf("/boss-flask/", StringComparison.OrdinalIgnoreCase) < 0)
                    || IsPrefabNameLoadedIgnoreCase(assetName)) continue;

                // This LoadAsset runs outside the tracked window, so a Convex Mesh warning from it
                // is reported as '<unknown>'.
                GameObject prefab = _bundle.LoadAsset<GameObject>(assetPath);
                // The root name must equal the key ignoring case and must not yet be claimed
                // case-sensitively; otherwise the prefab is skipped without a log line.
                if (prefab == null || !string.Equals(prefab.name, assetName, StringComparison.OrdinalIgnoreCase)
                    || !LoadedPrefabNames.Add(prefab.name)) continue;
                ShaderReplacment.Replace(prefab);
                AssetRegistry.Other.Add(prefab);
                loaded++;
            }
            Core.Diagnostics.ModLog.DiagnosticInfo("Alchemy", "Authored potion SFX/VFX available=" + loaded + ".");
        }

        /// <summary>
        /// Linear scan because LoadedPrefabNames compares ordinally; here 'VFX_potion_x' and
        /// 'vfx_Potion_x' count as the same name.
        /// </summary>
        private static bool IsPrefabNameLoadedIgnoreCase(string name)
        {
            foreach (string loadedName in LoadedPrefabNames)
            {
                if (string.Equals(loadedName, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves templates only through the direct prefab index, with no legacy fallback.
        /// Templates already in the registry are seeded into the local name set so they are not
        /// added again. A root whose name differs from its ID is renamed in memory and kept, unlike
        /// LoadPrefabGroup, which leaves that decision to the compatibility service.
        /// </summary>
        private static void LoadAlchemyVisualTemplates()
        {
            string[] templateNames = AlchemyVisualTemplateList.Names;
            // A null or empty list returns before the summary log line.
            if (templateNames == null || templateNames.Length == 0)
                return;

            HashSet<string> loadedTemplateNames = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < AssetRegistry.AlchemyVisualTemplates.Count; i++)
            {
                GameObject existingTemplate = AssetRegistry.AlchemyVisualTemplates[i];
                if (existingTemplate != null && !string.IsNullOrEmpty(existingTemplate.name))
                    loadedTemplateNames.Add(existingTemplate.name);
            }

            int normalizedRootNames = 0;
            int failed = 0;
            for (int i = 0; i < templateNames.Length; i++)
            {
                string prefabId = templateNames[i] != null ? templateNames[i].Trim() : string.Empty;
                if (prefabId.Length == 0 || loadedTemplateNames.Contains(prefabId))
                    continue;

                string assetPath;
                // A missing or empty path counts as failed and is recorded under category
                // 'Items/Template'.
                if (!PrefabPaths.TryGetValue(prefabId, out assetPath) || string.IsNullOrEmpty(assetPath))
                {
                    RecordMissingDeclaredPrefab(prefabId, "Items/Template");
                    failed++;
                    continue;
                }

                GameObject template = null;
                // Same tracking window as in LoadPrefabGroup, so Convex Mesh warnings here are
                // attributed to the template.
                _currentLoadingPrefabId = prefabId;
                _currentLoadingAssetPath = assetPath;
                _currentLoadingCategory = "Items/Template";
                try
                {
                    template = _bundle.LoadAsset<GameObject>(assetPath);
                }
                finally
                {
                    _currentLoadingPrefabId = null;
                    _currentLoadingAssetPath = null;
                    _currentLoadingCategory = null;
                }

                if (template == null)
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: Alchemy template path resolved but LoadAsset failed: " + prefabId + " -> " + assetPath);
                    failed++;
                    continue;
                }

                // Ordinal comparison, so a root named 'potion' declared as 'Potion' is also
                // renamed.
                if (!string.Equals(template.name, prefabId, StringComparison.Ordinal))
                {
                    string originalName = template.name;
                    template.name = prefabId;
                    normalizedRootNames++;
                    Core.Diagnostics.ModLog.WarningOnce(
                        "alchemy-template-root-normalized:" + prefabId,
                        "[Alchemy] Presentation template root name differed from its declared prefab ID and was normalized in memory: '" + originalName + "' -> '" + prefabId + "'. Path=" + assetPath);
                }

                ShaderReplacment.Replace(template);
                AssetRegistry.AlchemyVisualTemplates.Add(template);
                // Keeps a later duplicate in the declared list from loading a second copy.
                loadedTemplateNames.Add(prefabId);
            }

            // 'loaded' counts the whole registry list, including templates present before this
            // call. Example: with an empty registry, expected=10 and failed=2 give loaded=8; blank
            // or repeated list entries are neither loaded nor failed.
            Core.Diagnostics.ModLog.DiagnosticInfo("Alchemy", "Alchemy visual template load: expected=" + templateNames.Length + ", loaded=" + AssetRegistry.AlchemyVisualTemplates.Count + ", recoveredRootNameMismatches=" + normalizedRootNames + ", failed=" + failed + ".");
        }

        /// <summary>
        /// Records a missing prefab at most once per ID and category pair; empty IDs are ignored.
        /// Example: 'Sword' missing under 'Items/Weapons' twice gives one entry, while 'Sword'
        /// under 'Items/Template' adds a second.
        /// </summary>
        private static void RecordMissingDeclaredPrefab(string prefabId, string category)
        {
            if (string.IsNullOrEmpty(prefabId))
                return;

            string key = prefabId + "|" + (category ?? string.Empty);
            if (!MissingDeclaredPrefabKeys.Add(key))
                return;

            MissingDeclaredPrefabs.Add(new MissingDeclaredPrefabEntry(prefabId, category));
        }

        /// <summary>
        /// Counts recorded missing prefabs of one release class. The list is cleared only at the
        /// start of LoadAll, so after a run it still reflects that run.
        /// </summary>
        internal static int CountMissingDeclared(AssetReleaseClass releaseClass)
        {
            int count = 0;
            for (int i = 0; i < MissingDeclaredPrefabs.Count; i++)
                if (MissingDeclaredPrefabs[i].ReleaseClass == releaseClass) count++;
            return count;
        }

        /// <summary>
        /// Logs a one-line summary whenever anything is missing: as a warning when at least one
        /// entry is Required, otherwise as diagnostic info. The TSV file is written only with full
        /// diagnostics on, and a failure to write it is logged, not thrown.
        /// </summary>
        private static void WriteMissingDeclaredPrefabReport()
        {
            if (MissingDeclaredPrefabs.Count == 0)
                return;

            int required = 0;
            int optional = 0;
            int legacy = 0;
            // Every class other than Required and LegacyDormant counts as optional. Example:
            // entries classed Required, LegacyDormant and any third class give required=1,
            // legacy=1, optional=1.
            for (int i = 0; i < MissingDeclaredPrefabs.Count; i++)
            {
                switch (MissingDeclaredPrefabs[i].ReleaseClass)
                {
                    case AssetReleaseClass.Required:
                        required++;
                        break;
                    case AssetReleaseClass.LegacyDormant:
                        legacy++;
                        break;
                    default:
                        optional++;
                        break;
                }
            }

            string summary = "Skipped " + MissingDeclaredPrefabs.Count + " declared AssetBundle prefab(s): required=" + required + ", optional=" + optional + ", legacy/dormant=" + legacy + ". Run norlazo_diag for the classified list.";
            if (required > 0)
                Core.Diagnostics.ModLog.WarningOnce("missing-declared-assets-summary", "[AssetLoader] " + summary);
            else
                Core.Diagnostics.ModLog.DiagnosticInfo("AssetLoader", summary);

            if (!Core.Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            try
            {
                Core.Diagnostics.DiagnosticReportPaths.EnsureDirectory();
                string path = Core.Diagnostics.DiagnosticReportPaths.GetPath("NORLAZO_MissingDeclaredAssets.tsv");

                // false overwrites any earlier file, so the report holds this run only.
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    writer.WriteLine("PrefabId\tCategory\tReleaseClass\tSuggestedAction");
                    for (int i = 0; i < MissingDeclaredPrefabs.Count; i++)
                    {
                        MissingDeclaredPrefabEntry entry = MissingDeclaredPrefabs[i];
                        writer.Write(entry.PrefabId);
                        writer.Write('\t');
                        writer.Write(entry.Category);
                        writer.Write('\t');
                        // The enum value is written as its member name.
                        writer.Write(entry.ReleaseClass);
                        writer.Write('\t');
                        writer.WriteLine(AssetReleasePolicyService.SuggestedAction(entry.ReleaseClass));
                    }
                }

                Core.Diagnostics.ModLog.DiagnosticInfo("Assets", "Classified missing-asset report: " + path);
            }
            catch (Exception exception)
            {
                Core.Diagnostics.ModLog.WarningOnce(
                    "missing-declared-assets-report-failed",
                    "[AssetLoader] Missing declared prefabs were detected, but the diagnostic report could not be written: " + exception.Message);
            }
        }

        /// <summary>
        /// A second call does nothing because the installed flag is already false.
        /// </summary>
        internal static void StopDiagnosticCapture()
        {
            EndAssetWarningCapture();
        }

        /// <summary>
        /// Installs the handler at most once and only with full diagnostics on. It first rewrites
        /// the report file with a header, so each run starts a fresh report; if that write fails,
        /// the handler is still installed and each later write tries again.
        /// </summary>
        private static void BeginAssetWarningCapture()
        {
            if (_assetWarningCaptureInstalled || !Core.Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            try
            {
                string path = GetAssetLoadWarningReportPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path,
                    "NORLAZO ASSET LOAD WARNING CORRELATION REPORT" + Environment.NewLine
                    + "GeneratedUtc=" + DateTime.UtcNow.ToString("O") + Environment.NewLine
                    + "Only warnings emitted synchronously while a declared NORLAZO prefab is being loaded are correlated below." + Environment.NewLine
                    + Environment.NewLine);
            }
            catch (Exception exception)
            {
                Core.Diagnostics.ModLog.WarningOnce(
                    "asset-load-diagnostic-report-init-failed",
                    "[NORLAZO AssetLoadDiagnostic] Could not initialize the asset-load warning report: " + exception.Message);
            }

            // Subscribed even when the header could not be written.
            Application.logMessageReceived += OnUnityAssetLoadLog;
            _assetWarningCaptureInstalled = true;
        }

        /// <summary>
        /// Unsubscribes and clears the loading context so a later warning cannot be tied to a stale
        /// prefab.
        /// </summary>
        private static void EndAssetWarningCapture()
        {
            if (!_assetWarningCaptureInstalled)
                return;

            Application.logMessageReceived -= OnUnityAssetLoadLog;
            _assetWarningCaptureInstalled = false;
            _currentLoadingPrefabId = null;
            _currentLoadingAssetPath = null;
            _currentLoadingCategory = null;
        }

        /// <summary>
        /// Reacts only to Unity warnings whose text starts with 'Couldn't create a Convex Mesh',
        /// compared ordinally and case-sensitively; every other message is ignored. The warning is
        /// tagged with the prefab currently inside a tracked LoadAsset call, or '&lt;unknown&gt;'
        /// outside such a window.
        /// </summary>
        private static void OnUnityAssetLoadLog(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Warning || string.IsNullOrEmpty(condition) || !condition.StartsWith("Couldn't create a Convex Mesh", StringComparison.Ordinal))
                return;

            string loadingPrefabId = _currentLoadingPrefabId ?? "<unknown>";
            string loadingPath = _currentLoadingAssetPath ?? "<unknown>";
            string loadingCategory = _currentLoadingCategory ?? "<unknown>";
            // Joins prefab, path and message, so the same warning for the same prefab is written
            // once, while each different prefab or message gets its own entry.
            string signature = loadingPrefabId + "|" + loadingPath + "|" + condition;

            if (!CapturedAssetLoadWarnings.Add(signature))
                return;

            // Marks the declared ID so LoadPrefabGroup appends a collider inventory once LoadAsset
            // returns; with no tracked load the marker is '<unknown>'.
            PrefabsWithConvexWarnings.Add(loadingPrefabId);
            try
            {
                string path = GetAssetLoadWarningReportPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // true appends, so entries accumulate after the header written by
                // BeginAssetWarningCapture.
                using (StreamWriter writer = new StreamWriter(path, true))
                {
                    writer.WriteLine("============================================================");
                    writer.WriteLine("Utc=" + DateTime.UtcNow.ToString("O"));
                    writer.WriteLine("DeclaredPrefab=" + loadingPrefabId);
                    writer.WriteLine("Category=" + loadingCategory);
                    writer.WriteLine("AssetPath=" + loadingPath);
                    writer.WriteLine("UnityWarning=" + condition);
                    if (!string.IsNullOrEmpty(stackTrace))
                        writer.WriteLine("StackTrace=" + stackTrace);
                }

                Core.Diagnostics.ModLog.DiagnosticInfo(
                    "AssetLoadDiagnostic",
                    "Correlated Unity Convex Mesh warning with declared prefab '" + loadingPrefabId + "' [" + loadingCategory +
                    "] from '" + loadingPath + "'. Details were appended to " + Core.Diagnostics.DiagnosticReportPaths.GetPath("NORLAZO_AssetLoadWarnings.txt") + ".");
            }
            catch (Exception exception)
            {
                Core.Diagnostics.ModLog.WarningOnce(
                    "asset-load-convex-report-failed",
                    "[NORLAZO AssetLoadDiagnostic] Convex Mesh warning was observed, but the correlation report could not be written: " + exception.Message);
            }
        }

        /// <summary>
        /// Appends every MeshCollider under the prefab, with its path from the root, convex flag,
        /// mesh name and vertex and submesh counts; a null mesh is written as '&lt;null&gt;' with
        /// zero counts. It creates no directory, since the handler created it when it recorded the
        /// warning that triggered this call. Errors are logged under a key that includes the prefab
        /// ID and are not thrown.
        /// </summary>
        private static void AppendConvexColliderInventory(GameObject prefab, string prefabId, string assetPath, string category)
        {
            if (prefab == null)
                return;

            try
            {
                string path = GetAssetLoadWarningReportPath();
                // true includes colliders on inactive children.
                MeshCollider[] colliders = prefab.GetComponentsInChildren<MeshCollider>(true);
                using (StreamWriter writer = new StreamWriter(path, true))
                {
                    writer.WriteLine("ColliderInventoryFor=" + prefabId + " [" + category + "] " + assetPath);
                    writer.WriteLine("MeshColliderCount=" + (colliders != null ? colliders.Length : 0));
                    if (colliders != null)
                    {
                        for (int i = 0; i < colliders.Length; i++)
                        {
                            MeshCollider collider = colliders[i];

                            if (collider == null)
                                continue;

                            Mesh colliderMesh = collider.sharedMesh;
                            // The bracketed index is the array position, so it still counts
                            // entries skipped as null.
                            writer.WriteLine("  [" + i + "] path=" + GetTransformPath(collider.transform, prefab.transform) +
                                ", convex=" + collider.convex +
                                ", mesh=" + (colliderMesh != null ? colliderMesh.name : "<null>") +
                                ", vertices=" + (colliderMesh != null ? colliderMesh.vertexCount : 0) +
                                ", subMeshes=" + (colliderMesh != null ? colliderMesh.subMeshCount : 0));
                        }
                    }
                    writer.WriteLine();
                }
            }
            catch (Exception exception)
            {
                Core.Diagnostics.ModLog.WarningOnce(
                    "asset-load-convex-collider-inventory-failed:" + prefabId,
                    "[NORLAZO AssetLoadDiagnostic] Could not append MeshCollider inventory for '" + prefabId + "': " + exception.Message);
            }
        }

        /// <summary>
        /// Walks the parent chain up to and including root, then reverses it. Example: Leaf under
        /// Child under Root collects [Leaf, Child, Root] and returns 'Root/Child/Leaf'. If root is
        /// not an ancestor, the walk continues to the top of the hierarchy.
        /// </summary>
        private static string GetTransformPath(Transform transform, Transform root)
        {
            if (transform == null)
                return "<null>";

            List<string> names = new List<string>();
            for (Transform current = transform; current != null; current = current.parent)
            {
                names.Add(current.name);
                if (current == root)
                    break;
            }

            names.Reverse();
            return string.Join("/", names.ToArray());
        }

        /// <summary>
        /// Single place naming the warning report; the handler's log message builds the same path
        /// from the same file name.
        /// </summary>
        private static string GetAssetLoadWarningReportPath()
        {
            return Core.Diagnostics.DiagnosticReportPaths.GetPath("NORLAZO_AssetLoadWarnings.txt");
        }

        /// <summary>
        /// Clears and refills AssetRegistry.Items from the eleven category lists in this fixed
        /// order, keeping the first prefab of each name, compared case-sensitively.
        /// </summary>
        private static void RebuildCombinedItems()
        {
            AssetRegistry.Items.Clear();
            HashSet<string> existing = new HashSet<string>(StringComparer.Ordinal);

            AddRangeUnique(AssetRegistry.Items, AssetRegistry.ArmorItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.WeaponItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.ToolItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.FoodItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.PotionItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.ConsumableItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.RawFoodItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.RawConsumableItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.TrophyItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.MaterialItems, existing);
            AddRangeUnique(AssetRegistry.Items, AssetRegistry.MiscItems, existing);
        }

        /// <summary>
        /// For each combined item that has an ItemDrop and shared data, registers its consume, set,
        /// equip and attack status effects; an effect shared by many items is added once.
        /// </summary>
        private static void HarvestLinkedItemStatusEffects(HashSet<string> loadedStatusNames)
        {
            for (int i = 0; i < AssetRegistry.Items.Count; i++)
            {
                GameObject itemPrefab = AssetRegistry.Items[i];
                ItemDrop itemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
                if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                    continue;

                ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
                AddLinkedStatus(shared.m_consumeStatusEffect, loadedStatusNames);
                AddLinkedStatus(shared.m_setStatusEffect, loadedStatusNames);
                AddLinkedStatus(shared.m_equipStatusEffect, loadedStatusNames);
                AddLinkedStatus(shared.m_attackStatusEffect, loadedStatusNames);
            }
        }

        /// <summary>
        /// Null or unnamed effects are ignored; the set's Add result decides whether the effect is
        /// new.
        /// </summary>
        private static void AddLinkedStatus(StatusEffect status, HashSet<string> loadedStatusNames)
        {
            if (status == null || string.IsNullOrEmpty(status.name))
                return;

            if (loadedStatusNames.Add(status.name))
                AssetRegistry.LoadedStatusEffects.Add(status);
        }

        /// <summary>
        /// Looks each listed name up in the .asset index, loads it as a StatusEffect and registers
        /// it unless a status with the same object name is already registered. The check uses the
        /// loaded object's name, not the list entry, so an item-linked effect and a listed asset
        /// sharing a name yield one registration.
        /// </summary>
        private static void LoadStatusAssets(HashSet<string> loadedStatusNames)
        {
            string[] names = StatusAssetList.Names;

            for (int i = 0; i < names.Length; i++)
            {
                string selectedAssetPath;
                if (!AssetPaths.TryGetValue(names[i], out selectedAssetPath))
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: status asset not found: " + names[i]);
                    continue;
                }

                StatusEffect status = _bundle.LoadAsset<StatusEffect>(selectedAssetPath);

                if (status == null)
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: status path resolved but LoadAsset failed: " + names[i] + " -> " + selectedAssetPath);
                    continue;
                }

                if (!string.IsNullOrEmpty(status.name) && loadedStatusNames.Add(status.name))
                    AssetRegistry.LoadedStatusEffects.Add(status);
            }
        }

        /// <summary>
        /// For each generated definition looks up '&lt;PrefabId&gt;_icon.png' in the sprite index;
        /// e.g. PrefabId 'X' looks up 'X_icon.png'. A loaded sprite is stored in ExplicitIcons
        /// under the prefab ID; because LoadExplicitIcons runs first, it replaces an explicit icon
        /// with the same key. Icons absent from the index are skipped silently; only a resolved
        /// path that fails to load is logged.
        /// </summary>
        private static void LoadAlchemyGeneratedIcons()
        {
            Brivovel.Alchemy.AlchemyGeneratedItemDefinition[] definitions = Brivovel.Alchemy.AlchemyGeneratedPrefabCatalog.Definitions;
            if (definitions == null)
                return;

            int loaded = 0;
            for (int i = 0; i < definitions.Length; i++)
            {
                Brivovel.Alchemy.AlchemyGeneratedItemDefinition definition = definitions[i];
                if (definition == null || string.IsNullOrEmpty(definition.PrefabId))
                    continue;

                string assetKey = definition.PrefabId + "_icon.png";
                string selectedAssetPath;
                if (!SpritePaths.TryGetValue(assetKey, out selectedAssetPath) || string.IsNullOrEmpty(selectedAssetPath))
                    continue;

                Sprite icon = _bundle.LoadAsset<Sprite>(selectedAssetPath);
                if (icon == null)
                {
                    Core.Diagnostics.ModLog.DiagnosticWarning("Alchemy", "Baked Alchemy icon path resolved but Sprite load failed: " + assetKey + " -> " + selectedAssetPath);
                    continue;
                }

                AssetRegistry.ExplicitIcons[definition.PrefabId] = icon;
                loaded++;
            }

            Core.Diagnostics.ModLog.DiagnosticInfo("Alchemy", "Baked Alchemy icons loaded: " + loaded + "/" + definitions.Length + ". Missing baked icons will use the client runtime renderer.");
        }

        /// <summary>
        /// Each entry maps a bundle sprite file name to an ExplicitIcons key. A missing file logs a
        /// warning when the entry asks for one, a dedicated warning for the main menu logo, and
        /// diagnostic info otherwise. The main menu logo is skipped on headless runs and, when it
        /// loads as a Texture2D but not as a Sprite, is wrapped in a new Sprite.
        /// </summary>
        private static void LoadExplicitIcons()
        {
            ExplicitIconResource[] entries = ExplicitIconList.Entries;

            for (int i = 0; i < entries.Length; i++)
            {
                if (Launch.IsHeadless() && entries[i].Key == "MainMenuLogo")
                    continue;

                string selectedAssetPath;
                if (!SpritePaths.TryGetValue(entries[i].FileName, out selectedAssetPath))
                {
                    if (entries[i].WarnIfMissing)
                        Core.Diagnostics.ModLog.Warning("RalneZo: explicit icon not found: " + entries[i].FileName);
                    else if (entries[i].Key == "MainMenuLogo")
                        Core.Diagnostics.ModLog.Warning("[ObdalixLogo] ValheimLogoNorlazo.png is absent from the built embedded brivovelnature bundle. An asset visible in the Unity editor is not proof that it was included in the built bundle.");
                    else
                        Core.Diagnostics.ModLog.DiagnosticInfo("StatusIcons", "Optional dedicated icon is not authored yet: " + entries[i].FileName);
                    continue;
                }

                Sprite sprite = _bundle.LoadAsset<Sprite>(selectedAssetPath);

                // Some Unity/BepInEx bundles retain the imported texture object if the
                // Editor sprite/import settings do not exactly match the runtime path.
                // Convert that Texture2D to a Sprite without resizing the user's PNG.
                if (sprite == null && entries[i].Key == "MainMenuLogo")
                {
                    try
                    {
                        Texture2D logoTexture = _bundle.LoadAsset<Texture2D>(selectedAssetPath);
                        if (logoTexture != null && logoTexture.width > 0 && logoTexture.height > 0)
                        {
                            // Sprite.Create with the full texture rect, a centred pivot and 100
                            // pixels per unit, so the image keeps its original size.
                            sprite = Sprite.Create(logoTexture, new Rect(0f, 0f, logoTexture.width, logoTexture.height), new Vector2(0.5f, 0.5f), 100f);
                            if (sprite != null)
                                sprite.name = "ValheimLogoNorlazo";
                            Core.Diagnostics.ModLog.Info("[ObdalixLogo] Loaded main-menu Texture2D from the embedded bundle: " + selectedAssetPath + "; created UI Sprite=" + (sprite != null) + ".");
                        }
                    }
                    catch (Exception logoError)
                    {
                        Core.Diagnostics.ModLog.Warning("[ObdalixLogo] Could not load/convert Texture2D to Sprite: " + logoError.Message);
                    }
                }

                // Reached when neither the Sprite load nor the logo conversion produced a sprite;
                // the entry is left out of ExplicitIcons.
                if (sprite == null)
                {
                    if (entries[i].WarnIfMissing || entries[i].Key == "MainMenuLogo")
                        Core.Diagnostics.ModLog.Warning("RalneZo: explicit icon could not be loaded as Sprite/Texture2D: " + entries[i].FileName + " -> " + selectedAssetPath);
                    else
                        Core.Diagnostics.ModLog.DiagnosticInfo("StatusIcons", "Optional dedicated icon could not be loaded: " + entries[i].FileName);
                    continue;
                }

                // Indexer assignment, so a later entry with the same key replaces an earlier one.
                AssetRegistry.ExplicitIcons[entries[i].Key] = sprite;
                if (entries[i].Key == "MainMenuLogo")
                    Core.Diagnostics.ModLog.Info("[ObdalixLogo] Logo asset registered from embedded bundle at " + selectedAssetPath + " (" + (sprite.texture != null ? sprite.texture.width.ToString() : "?") + "x" + (sprite.texture != null ? sprite.texture.height.ToString() : "?") + ").");

            }
        }

        private static void LoadScreens()
        {
            LoadSpriteList(ScreenList.Names, AssetRegistry.Screens, "screen");
        }

        private static void LoadMinimapIcons()
        {
            LoadSpriteList(MinimapIconList.Names, AssetRegistry.MinimapIcons, "minimap icon");
        }

        /// <summary>
        /// Loads each named sprite into target in list order. A name absent from the index logs a
        /// warning, while a resolved path that fails to load as a Sprite is dropped without a
        /// message, so positions in target need not match positions in names.
        /// </summary>
        private static void LoadSpriteList(string[] names, List<Sprite> target, string label)
        {
            if (names == null || target == null)
                return;

            for (int i = 0; i < names.Length; i++)
            {
                string selectedAssetPath;
                if (!SpritePaths.TryGetValue(names[i], out selectedAssetPath))
                {
                    Core.Diagnostics.ModLog.Warning("RalneZo: " + label + " not found: " + names[i]);
                    continue;
                }

                Sprite sprite = _bundle.LoadAsset<Sprite>(selectedAssetPath);

                if (sprite != null)
                    target.Add(sprite);
            }
        }

        /// <summary>
        /// Appends non-null objects whose name is new to the shared set; because the set spans all
        /// calls, a name seen in an earlier source list blocks later ones. Example: if two lists
        /// held a prefab named 'A', only the copy from the list passed first is kept.
        /// </summary>
        private static void AddRangeUnique(List<GameObject> target, List<GameObject> source, HashSet<string> existing)
        {
            if (target == null || source == null || existing == null)
                return;

            for (int i = 0; i < source.Count; i++)
            {
                GameObject obj = source[i];

                if (obj == null)
                    continue;

                if (existing.Add(obj.name))
                    target.Add(obj);
            }
        }
    }
}
