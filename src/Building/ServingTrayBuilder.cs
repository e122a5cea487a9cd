/*
 * Turns item prefabs into placeable build pieces and adds them to the PieceTable reached through
 * the serving tray prefab's ItemDrop shared data. SetupBuildPieces first walks a fixed,
 * deduplicated list of prefab names with assigned categories. When auto inclusion is on, it then
 * scans the passed prefabs and ObjectDB items for unlisted consumables and files them under Food.
 * Each accepted prefab is edited in place: colliders on its visual root are trimmed or given a box
 * fallback, its particle systems are stripped, and Piece and WearNTear components are added or
 * reused and filled from a template build piece. A sparkles child cloned from the template is then
 * attached. Names of pieces this instance added are kept, so RemoveNorlazoBuildPieces only does
 * anything after SetupBuildPieces has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Runtime;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Building
{
    /// <summary>
    /// Keeps state across the two public calls: the prefab list and listed-name set from the latest
    /// setup, and the names this instance appended to the table.
    /// </summary>
    public sealed class ServingTrayBuilder
    {
        /// <summary>
        /// Holds names of prefabs this instance appended to the piece table, recorded only when
        /// EnsureInPieceTable reports a new entry. A prefab already in the table before setup is
        /// never recorded, so removal leaves it alone. Ordinal comparison makes matching
        /// case-sensitive.
        /// </summary>
        private readonly HashSet<string> _norlazoAddedPieceNames =
            new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The ItemDrop shared data of this prefab supplies the PieceTable that receives every
        /// prepared piece.
        /// </summary>
        private const string ServingTrayPrefabName = "Feaster";
        /// <summary>
        /// This is the first template candidate tried. The sparkles child is looked up on whichever
        /// candidate actually resolves.
        /// </summary>
        private const string PreferredTemplatePrefabName = "FierySvinstew";
        /// <summary>
        /// Searched for on the template and on each prefab. The clone is renamed to this, so a
        /// later setup run finds and replaces the earlier clone.
        /// </summary>
        private const string SparklesChildName = "fx_ItemSparkles";

        /// <summary>
        /// When true, SetupBuildPieces also scans for unlisted consumable items after the listed
        /// ones.
        /// </summary>
        private static readonly bool AutoIncludeUnlistedConsumables = true;
        /// <summary>
        /// Passed to SanitizeForBuildPiece. True destroys every MeshCollider under the visual root;
        /// false would keep those whose shared mesh exists and is readable.
        /// </summary>
        private static readonly bool RemoveAllMeshColliders = true;

        /// <summary>
        /// Built once when the type is initialized and shared by all instances.
        /// </summary>
        private static readonly Entry[] Entries = BuildEntries();

        /// <summary>
        /// Prefab list from the last SetupBuildPieces call, scanned first by BuildAutoScanList; it
        /// may be null.
        /// </summary>
        private List<GameObject> _prefabs;
        /// <summary>
        /// Holds every listed prefab name, whether or not the prefab was found or prepared. The
        /// auto scan skips these, so a listed item is never reprocessed as Food.
        /// </summary>
        private HashSet<string> _registeredNames;

        /// <summary>
        /// One listed prefab name and the build category it is filed under.
        /// </summary>
        private struct Entry
        {
            public readonly string PrefabName;
            public readonly Piece.PieceCategory Category;

            public Entry(string prefabName, Piece.PieceCategory category)
            {
                PrefabName = prefabName;
                Category = category;
            }
        }

        /// <summary>
        /// Collects names per category in declaration order and hands the list to Deduplicate,
        /// where the first category a name appears under wins. AppleVinegar_bal is registered under
        /// Meads and again under Food, so it stays a Meads piece.
        /// </summary>
        private static Entry[] BuildEntries()
        {
            List<Entry> list = new List<Entry>(128);

            Register(list, Piece.PieceCategory.Meads,
                "OilBase_bal",
                "Bulion_bal",
                "Oil_bal",
                "RefinedOil_bal",
                "Milk_bal",
                "MagmaCoctail_bal",
                "KingsJam_bal",
                "FruitPunch_bal",
                "BloodyVial_bal",
                "BlackBerryJuice_bal",
                "AppleVinegar_bal");

            Register(list, Piece.PieceCategory.Food,
                "HoneyGlazedApple_bal",
                "IceBerryPancake_bal",
                "Liverwurst_bal",
                "SpicyBurger_bal",
                "SpiecedDrakeChop_bal",
                "Surstromming_bal",
                "SwampSkause_bal",
                "VegetablePuree_bal",
                "VegetableSoup_bal",
                "WhiteCheese_bal",
                "WinterStew_bal",
                "CarrotFries_bal",
                "RoastedFish_bal",
                "CabbageWrapDrake_bal",
                "Cotlet_bal",
                "RedStew_bal",
                "GoatStew_bal",
                "CrustedMeat_bal",
                "MeatBalls_bal",
                "MeatRoll_bal",
                "MagnaTarta_bal",
                "ShrededMeat_bal",
                "MincedFenringStew_bal",
                "CarrotCrowSalad_bal",
                "SharkMeatCooked_bal",
                "TrollMeatCooked_bal",
                "NumbMeal_bal",
                "GrilledCheese_bal",
                "GoatMeatCooked_bal",
                "FenringMeatCooked_bal",
                "DrakeMeatCooked_bal",
                "CrabLegsCooked_bal",
                "CookedCrowMeat_bal",
                "Cheese_bal",
                "ClamMeat_bal",
                "BatWingCooked_bal",
                "FishSkewer_bal",
                "Burger_bal",
                "ChickenMarsala_bal",
                "ChickenNuggets_bal",
                "FruitSalad_bal",
                "GrilledShrooms_bal",
                "BlueberryPie_bal",
                "ApplePie_bal",
                "AshlandCurry_bal",
                "BloodfruitSoup_bal",
                "BloodyBearJerky_bal",
                "BloodyCreamPie_bal",
                "SteakCooked_bal",
                "ApplePie_bal",
                "AppleVinegar_bal");

            Register(list, Piece.PieceCategory.Feasts,
                "CookedDragonRibs_bal",
                "RostedTrollBits_bal",
                "HappyMeal_bal",
                "SeaFoodPlatter_bal",
                "DragonfireBarbecue_bal",
                "Breakfast_bal");

            return Deduplicate(list);
        }

        // -----------------------------------------------------------------------------------
        // Public entry point
        // -----------------------------------------------------------------------------------

        public void SetupBuildPieces(List<GameObject> prefabs)
        {
            // Stored for BuildAutoScanList and must be set before the auto scan below reads it.
            _prefabs = prefabs;
            // Called before any FindPrefabAny lookup in this method.
            ContentResolver.PrepareObjectDb(ObjectDB.instance, false);
            // Rebuilt on every call from the static Entries.
            _registeredNames = BuildRegisteredNameSet();

            // The outer catch logs the whole exception as fatal. The per-item catches below keep
            // one bad prefab from stopping either loop.
            try
            {
                PieceTable pieceTable;
                // Both early returns are quiet here because the helper called has already logged a
                // warning.
                if (!TryGetServingTrayPieceTable(out pieceTable))
                {
                    return;
                }

                GameObject templatePrefab;
                Piece templatePiece;
                WearNTear templateWnt;
                if (!TryResolveTemplateAll(PreferredTemplatePrefabName, out templatePrefab, out templatePiece, out templateWnt))
                {
                    return;
                }

                // May be null when the resolved template has no such child; prepared prefabs then
                // get no sparkles clone.
                Transform templateSparkles = FindChildRecursiveByName(templatePrefab.transform, SparklesChildName);

                if (pieceTable.m_pieces == null)
                {
                    pieceTable.m_pieces = new List<GameObject>();
                }

                // These counters only feed the summary line logged at the end.
                int manualPreparedCount = 0;
                int manualAddedCount = 0;
                int manualMissingCount = 0;
                int manualFailedCount = 0;
                int autoPreparedCount = 0;
                int autoAddedCount = 0;
                int autoFailedCount = 0;
                int autoSkippedNotConsumableCount = 0;

                for (int index = 0; index < Entries.Length; index++)
                {
                    Entry entry = Entries[index];
                    if (string.IsNullOrEmpty(entry.PrefabName))
                    {
                        continue;
                    }

                    try
                    {
                        // A listed name that does not resolve counts as missing, not failed, and
                        // nothing is changed.
                        GameObject prefab = FindPrefabAny(entry.PrefabName);
                        if (prefab == null)
                        {
                            manualMissingCount++;
                            Warn("listed item not found: " + entry.PrefabName);
                            continue;
                        }

                        string manualFailureReason;
                        // Listed items pass requireConsumable as false, so any prefab with
                        // ItemDrop shared data qualifies, consumable or not.
                        if (!TryPrepareAsServingTrayPiece(
                            prefab,
                            templatePiece,
                            templateWnt,
                            templateSparkles,
                            entry.Category,
                            false,
                            out manualFailureReason))
                        {
                            manualFailedCount++;
                            Warn("could not prepare listed item: " + prefab.name + " reason=" + manualFailureReason);
                            continue;
                        }

                        manualPreparedCount++;
                        // A prefab that is prepared but already present counts toward
                        // ManualPrepared only, and its name is not recorded for removal.
                        if (EnsureInPieceTable(pieceTable, prefab))
                        {
                            _norlazoAddedPieceNames.Add(prefab.name);
                            manualAddedCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        manualFailedCount++;
                        Warn("exception while preparing listed item " + entry.PrefabName + ": " + ex.Message);
                    }
                }

                if (AutoIncludeUnlistedConsumables)
                {
                    List<GameObject> scanList = BuildAutoScanList();
                    // Every auto-included item is filed under Food regardless of its kind.
                    Piece.PieceCategory scanCategory = Piece.PieceCategory.Food;

                    for (int index = 0; index < scanList.Count; index++)
                    {
                        GameObject prefab = scanList[index];
                        if (prefab == null || string.IsNullOrEmpty(prefab.name))
                        {
                            continue;
                        }

                        // Skips listed names even when their manual pass failed or found nothing.
                        if (_registeredNames != null && _registeredNames.Contains(prefab.name))
                        {
                            continue;
                        }

                        // Names already in the table, from the game or an earlier run, are left
                        // alone, so their prefabs are not modified again by the auto pass.
                        if (ContainsPieceByName(pieceTable, prefab.name))
                        {
                            continue;
                        }

                        try
                        {
                            ItemDrop unusedDrop;
                            // Checked before preparation so that non-consumables count as skipped
                            // rather than failed. TryPrepareAsServingTrayPiece repeats the check
                            // through requireConsumable.
                            if (!IsConsumablePrefab(prefab, out unusedDrop))
                            {
                                autoSkippedNotConsumableCount++;
                                continue;
                            }

                            string autoFailureReason;
                            if (!TryPrepareAsServingTrayPiece(
                                prefab,
                                templatePiece,
                                templateWnt,
                                templateSparkles,
                                scanCategory,
                                true,
                                out autoFailureReason))
                            {
                                autoFailedCount++;
                                Warn("could not prepare auto consumable: " + prefab.name + " reason=" + autoFailureReason);
                                continue;
                            }

                            autoPreparedCount++;
                            if (EnsureInPieceTable(pieceTable, prefab))
                            {
                                _norlazoAddedPieceNames.Add(prefab.name);
                                autoAddedCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            autoFailedCount++;
                            Warn("exception while preparing auto item " + prefab.name + ": " + ex.Message);
                        }
                    }
                }

                ModLog.DiagnosticInfo("Building",
                    "ServingTray pieces ensured. " +
                    "ManualPrepared=" + manualPreparedCount +
                    " ManualAdded=" + manualAddedCount +
                    " ManualMissing=" + manualMissingCount +
                    " ManualFailed=" + manualFailedCount +
                    " AutoPrepared=" + autoPreparedCount +
                    " AutoAdded=" + autoAddedCount +
                    " AutoFailed=" + autoFailedCount +
                    " AutoSkippedNotConsumable=" + autoSkippedNotConsumableCount);
            }
            catch (Exception ex)
            {
                // Passes the exception itself rather than its Message, so the logged text is its
                // ToString, which includes the stack trace.
                Warn("fatal setup exception: " + ex);
            }
        }

        /// <summary>
        /// Removes from the serving tray table every entry whose name SetupBuildPieces recorded on
        /// this instance. Only table membership is undone; the Piece, WearNTear, collider and
        /// particle changes made to the prefabs stay.
        /// </summary>
        public void RemoveNorlazoBuildPieces()
        {
            // When nothing was added, the table is not even looked up.
            if (_norlazoAddedPieceNames.Count == 0)
            {
                return;
            }

            PieceTable pieceTable;
            if (!TryGetServingTrayPieceTable(out pieceTable) || pieceTable == null || pieceTable.m_pieces == null)
            {
                return;
            }

            // Walks backward so RemoveAt does not shift entries still to be visited. Every entry
            // with a recorded name is removed, duplicates included.
            for (int index = pieceTable.m_pieces.Count - 1; index >= 0; index--)
            {
                GameObject piece = pieceTable.m_pieces[index];
                if (piece != null && _norlazoAddedPieceNames.Contains(piece.name))
                {
                    pieceTable.m_pieces.RemoveAt(index);
                }
            }
        }

        // -----------------------------------------------------------------------------------
        // Piece preparation logic
        // -----------------------------------------------------------------------------------

        private static bool TryPrepareAsServingTrayPiece(
            GameObject prefab,
            Piece templatePiece,
            WearNTear templateWnt,
            Transform templateSparkles,
            Piece.PieceCategory category,
            bool requireConsumable,
            out string failureReason)
        {
            // Every check that can refuse a prefab runs before any component is changed, so those
            // false results leave the prefab as it was. An exception after that point can leave it
            // partly converted. failureReason is null on success and otherwise holds a short
            // reason or the exception message.
            failureReason = "unknown";

            try
            {
                if (prefab == null)
                {
                    failureReason = "prefab is null";
                    return false;
                }

                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                {
                    failureReason = "ItemDrop/shared missing";
                    return false;
                }

                // Only the auto scan sets requireConsumable.
                if (requireConsumable && !IsConsumable(drop))
                {
                    failureReason = "not consumable";
                    return false;
                }

                if (templatePiece == null || templateWnt == null)
                {
                    failureReason = "template Piece/WearNTear missing";
                    return false;
                }

                // Chosen before sanitizing so that collider trimming and the three wear-state
                // references all act on the same object.
                GameObject visualRoot = PickVisualRoot(prefab);
                if (visualRoot == null)
                {
                    failureReason = "no visual root";
                    return false;
                }

                // May be null; the piece then has no icon.
                Sprite icon = SafeFirstIcon(drop);

                // Colliders are trimmed only under the visual root; colliders elsewhere on the
                // prefab are kept.
                SanitizeForBuildPiece(visualRoot, RemoveAllMeshColliders);
                // Passing null preserves nothing, so every particle system on the whole prefab is
                // removed. This runs before the sparkles clone is attached below, so any particle
                // systems the clone carries survive.
                StripParticleSystems(prefab, null);

                Piece piece = prefab.GetComponent<Piece>();
                // Reuses an existing Piece, so running setup again overwrites the same component
                // instead of adding a second one.
                if (piece == null) piece = prefab.AddComponent<Piece>();

                // Template settings are copied first. The four fields set next come from the item
                // itself and are not among those copied.
                CopyPieceSettings(piece, templatePiece);

                piece.m_category = category;
                piece.m_icon = icon;
                piece.m_name = drop.m_itemData.m_shared.m_name;
                piece.m_description = drop.m_itemData.m_shared.m_description;

                // The piece costs one of the item it is built from, with no per-level amount and
                // the recover flag set.
                SetSingleRequirement(piece, drop, 1, 0, true);

                WearNTear wnt = prefab.GetComponent<WearNTear>();
                if (wnt == null) wnt = prefab.AddComponent<WearNTear>();

                CopyWearNTearSettings(wnt, templateWnt);

                // The same visual object stands for the new, worn and broken states, so wear never
                // swaps the model.
                wnt.m_new = visualRoot;
                wnt.m_worn = visualRoot;
                wnt.m_broken = visualRoot;

                // Returns null when the template has no sparkles or cloning fails; the existing
                // m_pieceDisabledObj is then left as it was.
                GameObject clonedSparkles = ApplyTemplateSparkles(prefab, templateSparkles);
                if (clonedSparkles != null)
                {
                    drop.m_pieceDisabledObj = clonedSparkles;
                }

                drop.m_pieceEnableObj = null;

                failureReason = null;
                return true;
            }
            catch (Exception ex)
            {
                failureReason = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Follows the tray prefab's ItemDrop shared data to its m_buildPieces table and guarantees
        /// that m_pieces is non-null on success. Each failure path logs its own warning, which is
        /// why callers return without logging.
        /// </summary>
        private bool TryGetServingTrayPieceTable(out PieceTable table)
        {
            table = null;

            try
            {
                GameObject tray = FindPrefabAny(ServingTrayPrefabName);
                if (tray == null)
                {
                    Warn("could not find prefab: " + ServingTrayPrefabName);
                    return false;
                }

                ItemDrop drop = tray.GetComponent<ItemDrop>();
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
                {
                    Warn(ServingTrayPrefabName + " ItemDrop/shared missing.");
                    return false;
                }

                // The table object itself is handed back, so every addition or removal made
                // through it changes that PieceTable.
                table = drop.m_itemData.m_shared.m_buildPieces;
                if (table == null)
                {
                    Warn(ServingTrayPrefabName + " has no PieceTable.");
                    return false;
                }

                if (table.m_pieces == null)
                {
                    table.m_pieces = new List<GameObject>();
                }

                return true;
            }
            catch (Exception ex)
            {
                Warn("could not resolve " + ServingTrayPrefabName + " PieceTable: " + ex.Message);
                return false;
            }
        }

        private bool TryResolveTemplateAll(
            string requestedName,
            out GameObject templateGo,
            out Piece templatePiece,
            out WearNTear templateWnt)
        {
            // The outputs stay null unless a candidate is found.
            templateGo = null;
            templatePiece = null;
            templateWnt = null;

            // Candidates are tried in order, and the first prefab carrying both Piece and
            // WearNTear wins. The requested name goes first, then the fixed fallbacks.
            string[] candidates =
            {
                requestedName,
                PreferredTemplatePrefabName,
                "piece_chest_wood",
                "wood_wall",
                "wood_floor",
                "piece_chest"
            };

            for (int i = 0; i < candidates.Length; i++)
            {
                string candidate = candidates[i];
                if (string.IsNullOrEmpty(candidate))
                {
                    continue;
                }

                try
                {
                    GameObject prefab = FindPrefabAny(candidate);
                    if (prefab == null)
                    {
                        continue;
                    }

                    Piece p = prefab.GetComponent<Piece>();
                    WearNTear w = prefab.GetComponent<WearNTear>();
                    if (p == null || w == null)
                    {
                        continue;
                    }

                    templateGo = prefab;
                    templatePiece = p;
                    templateWnt = w;
                    return true;
                }
                catch (Exception ex)
                {
                    // A throwing candidate is logged and the next one is tried.
                    Warn("template candidate failed " + candidate + ": " + ex.Message);
                }
            }

            Warn("could not resolve template Piece+WearNTear. Requested=" + requestedName);
            return false;
        }

        /// <summary>
        /// Every prefab lookup in this class goes through here, so the lookup rules are those of
        /// ContentResolver.FindPrefab.
        /// </summary>
        private GameObject FindPrefabAny(string name)
        {
            return ContentResolver.FindPrefab(name);
        }

        /// <summary>
        /// Merges _prefabs first, then ObjectDB items, keeping the first object for each name. A
        /// prefab in _prefabs therefore hides an ObjectDB item of the same name. Null sources are
        /// skipped.
        /// </summary>
        private List<GameObject> BuildAutoScanList()
        {
            List<GameObject> list = new List<GameObject>(256);
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

            AddUniquePrefabsFromList(list, seen, _prefabs);

            if (ObjectDB.instance != null && ObjectDB.instance.m_items != null)
            {
                AddUniquePrefabsFromList(list, seen, ObjectDB.instance.m_items);
            }

            return list;
        }

        /// <summary>
        /// Appends source prefabs whose names are new to seen, and drops null or unnamed objects.
        /// Because seen is shared across calls, the order of the sources decides which duplicate
        /// stays.
        /// </summary>
        private static void AddUniquePrefabsFromList(List<GameObject> output, HashSet<string> seen, List<GameObject> source)
        {
            if (output == null || seen == null || source == null)
            {
                return;
            }

            for (int index = 0; index < source.Count; index++)
            {
                GameObject prefab = source[index];
                if (prefab == null || string.IsNullOrEmpty(prefab.name))
                {
                    continue;
                }

                if (!seen.Add(prefab.name))
                {
                    continue;
                }

                output.Add(prefab);
            }
        }

        /// <summary>
        /// Returns true only when it actually appends; a name already in the table or a null
        /// argument returns false. Callers use that result to decide whether to record the name for
        /// removal.
        /// </summary>
        private static bool EnsureInPieceTable(PieceTable pieceTable, GameObject prefab)
        {
            if (pieceTable == null || prefab == null)
            {
                return false;
            }

            if (pieceTable.m_pieces == null)
            {
                pieceTable.m_pieces = new List<GameObject>();
            }

            if (ContainsPieceByName(pieceTable, prefab.name))
            {
                return false;
            }

            pieceTable.m_pieces.Add(prefab);
            return true;
        }

        /// <summary>
        /// A linear scan comparing names with ordinal equality. Null entries are skipped and an
        /// empty name never matches.
        /// </summary>
        private static bool ContainsPieceByName(PieceTable pieceTable, string prefabName)
        {
            if (pieceTable == null || pieceTable.m_pieces == null || string.IsNullOrEmpty(prefabName))
            {
                return false;
            }

            for (int index = 0; index < pieceTable.m_pieces.Count; index++)
            {
                GameObject piece = pieceTable.m_pieces[index];
                if (piece != null && piece.name == prefabName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// drop is set to the ItemDrop found, possibly null, even when the result is false.
        /// </summary>
        private static bool IsConsumablePrefab(GameObject prefab, out ItemDrop drop)
        {
            drop = null;
            if (prefab == null)
            {
                return false;
            }

            drop = prefab.GetComponent<ItemDrop>();
            return IsConsumable(drop);
        }

        /// <summary>
        /// An item counts as consumable when its shared item type equals ItemType.Consumable;
        /// missing item data counts as not consumable.
        /// </summary>
        private static bool IsConsumable(ItemDrop drop)
        {
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                return false;
            }

            return drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;
        }

        /// <summary>
        /// Picks the object that becomes the wear-state model and collider root. The order is a
        /// descendant named attach, else one named model, else the first renderer (inactive ones
        /// included) that is not a ParticleSystemRenderer, else the prefab itself. It never returns
        /// null for a non-null prefab.
        /// </summary>
        private static GameObject PickVisualRoot(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }

            Transform attach = FindChildRecursiveByName(prefab.transform, "attach");
            if (attach != null)
            {
                return attach.gameObject;
            }

            Transform model = FindChildRecursiveByName(prefab.transform, "model");
            if (model != null)
            {
                return model.gameObject;
            }

            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null)
                {
                    continue;
                }

                if (renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                return renderer.gameObject;
            }

            return prefab;
        }

        /// <summary>
        /// A depth-first, pre-order search that checks root itself first and returns the first
        /// match, so a root with the wanted name wins over any child. Names compare exactly.
        /// </summary>
        private static Transform FindChildRecursiveByName(Transform root, string childName)
        {
            if (root == null || string.IsNullOrEmpty(childName))
            {
                return null;
            }

            if (root.name == childName)
            {
                return root;
            }

            for (int index = 0; index < root.childCount; index++)
            {
                Transform result = FindChildRecursiveByName(root.GetChild(index), childName);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes an earlier clone only when it is a direct child of prefab, so a deeper object
        /// with the same name is kept. The new clone is created inactive and parented with
        /// worldPositionStays false, so it keeps the template child's local position, rotation and
        /// scale relative to the prefab. If parenting throws, the unparented clone is still
        /// returned.
        /// </summary>
        private static GameObject ApplyTemplateSparkles(GameObject prefab, Transform templateSparkles)
        {
            try
            {
                if (prefab == null || templateSparkles == null)
                {
                    return null;
                }

                Transform existing = FindChildRecursiveByName(prefab.transform, SparklesChildName);
                if (existing != null && existing.parent == prefab.transform)
                {
                    UnityEngine.Object.DestroyImmediate(existing.gameObject);
                }

                GameObject sparklesObj = UnityEngine.Object.Instantiate(templateSparkles.gameObject);
                sparklesObj.name = SparklesChildName;
                sparklesObj.SetActive(false);

                try
                {
                    sparklesObj.transform.SetParent(prefab.transform, false);
                }
                catch (Exception ex)
                {
                    Warn("could not parent sparkles to " + prefab.name + ": " + ex.Message);
                }

                return sparklesObj;
            }
            catch (Exception ex)
            {
                Warn("could not apply sparkles to " + (prefab != null ? prefab.name : "null") + ": " + ex.Message);
                return null;
            }
        }

        private static void StripRootParticleSystems(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }

            try
            {
                ParticleSystem rootPs = prefab.GetComponent<ParticleSystem>();
                if (rootPs != null)
                {
                    ParticleSystemRenderer rootRenderer = prefab.GetComponent<ParticleSystemRenderer>();
                    if (rootRenderer != null)
                    {
                        UnityEngine.Object.DestroyImmediate(rootRenderer);
                    }

                    UnityEngine.Object.DestroyImmediate(rootPs);
                }
            }
            catch (Exception ex)
            {
                Warn("could not strip root ParticleSystem from " + prefab.name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// When preserve is given, that transform and its descendants are spared; inactive children
        /// are included in the search. Each ParticleSystemRenderer is destroyed before its
        /// ParticleSystem, since Unity will not remove a component that another on the same object
        /// depends on.
        /// </summary>
        private static void StripParticleSystems(GameObject prefab, Transform preserve)
        {
            if (prefab == null)
            {
                return;
            }

            try
            {
                ParticleSystem[] systems = prefab.GetComponentsInChildren<ParticleSystem>(true);
                for (int index = systems.Length - 1; index >= 0; index--)
                {
                    ParticleSystem system = systems[index];
                    if (system == null)
                    {
                        continue;
                    }

                    if (preserve != null && (system.transform == preserve || system.transform.IsChildOf(preserve)))
                    {
                        continue;
                    }

                    ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
                    if (renderer != null)
                    {
                        UnityEngine.Object.DestroyImmediate(renderer);
                    }

                    UnityEngine.Object.DestroyImmediate(system);
                }
            }
            catch (Exception ex)
            {
                Warn("could not strip ParticleSystems from " + prefab.name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Works in two passes. The first destroys MeshColliders under visual as
        /// removeAllMeshColliders dictates; the second adds a box fallback if no collider of any
        /// type remains. DestroyImmediate is what lets the second pass see the removals, because a
        /// deferred Destroy would still report the colliders. On any exception the fallback is
        /// attempted anyway, which may add a box next to surviving colliders.
        /// </summary>
        private static void SanitizeForBuildPiece(GameObject visual, bool removeAllMeshColliders)
        {
            if (visual == null)
            {
                return;
            }

            try
            {
                MeshCollider[] meshColliders = visual.GetComponentsInChildren<MeshCollider>(true);
                for (int index = meshColliders.Length - 1; index >= 0; index--)
                {
                    MeshCollider collider = meshColliders[index];
                    if (collider == null)
                    {
                        continue;
                    }

                    bool shouldDestroy = removeAllMeshColliders;
                    // With removal off, a collider is still dropped when it has no mesh or its
                    // mesh is not CPU-readable.
                    if (!shouldDestroy)
                    {
                        if (collider.sharedMesh == null)
                        {
                            shouldDestroy = true;
                        }
                        else
                        {
                            shouldDestroy = !collider.sharedMesh.isReadable;
                        }
                    }

                    if (shouldDestroy)
                    {
                        UnityEngine.Object.DestroyImmediate(collider);
                    }
                }

                Collider[] allColliders = visual.GetComponentsInChildren<Collider>(true);
                bool hasAnyCollider = false;

                for (int index = 0; index < allColliders.Length; index++)
                {
                    // Unity's overloaded null check skips components already destroyed.
                    if (allColliders[index] != null)
                    {
                        hasAnyCollider = true;
                        break;
                    }
                }

                if (!hasAnyCollider)
                {
                    EnsureBoxColliderFallback(visual);
                }
            }
            catch (Exception ex)
            {
                Warn("collider sanitize failed for " + visual.name + ": " + ex.Message);
                try
                {
                    EnsureBoxColliderFallback(visual);
                }
                catch (Exception fallbackEx)
                {
                    ModLog.DebugOnce("servingtray-collider-fallback", "Building",
                        "Serving tray collider fallback failed: " + fallbackEx.Message);
                }
            }
        }

        /// <summary>
        /// Fits a BoxCollider on visual itself, reusing one already there. With no usable renderer,
        /// it falls back to a 0.25 cube at the local origin.
        /// </summary>
        private static void EnsureBoxColliderFallback(GameObject visual)
        {
            if (visual == null)
            {
                return;
            }

            BoxCollider box = visual.GetComponent<BoxCollider>();
            if (box == null)
            {
                box = visual.AddComponent<BoxCollider>();
            }

            Bounds bounds;
            if (!TryGetRendererBounds(visual, out bounds))
            {
                box.center = Vector3.zero;
                box.size = Vector3.one * 0.25f;
                return;
            }

            // Renderer bounds are a world-space box, so both center and size are carried into
            // visual's local space. Scale and rotation feed into the size, and rotation can flip
            // signs, hence the absolute values. For example, world size (0.4, 0.02, 0.3) under a
            // uniform lossy scale of 2 becomes (0.2, 0.01, 0.15), and the clamp below raises y to
            // 0.05.
            Vector3 localCenter = visual.transform.InverseTransformPoint(bounds.center);
            Vector3 localSize = visual.transform.InverseTransformVector(bounds.size);
            localSize = new Vector3(Mathf.Abs(localSize.x), Mathf.Abs(localSize.y), Mathf.Abs(localSize.z));

            // Each axis is at least 0.05 so a flat model still gets a box with some thickness.
            if (localSize.x < 0.05f) localSize.x = 0.05f;
            if (localSize.y < 0.05f) localSize.y = 0.05f;
            if (localSize.z < 0.05f) localSize.z = 0.05f;

            box.center = localCenter;
            box.size = localSize;
        }

        /// <summary>
        /// Merges the world bounds of every non-particle renderer under root, inactive ones
        /// included. The first renderer's bounds replace the placeholder instead of being merged,
        /// so the root position is not dragged into the result. When none qualify, it returns false
        /// with a zero-size box at the root position, or at the origin for a null root.
        /// </summary>
        private static bool TryGetRendererBounds(GameObject root, out Bounds bounds)
        {
            bounds = new Bounds(root != null ? root.transform.position : Vector3.zero, Vector3.zero);

            if (root == null)
            {
                return false;
            }

            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            bool found = false;

            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null)
                {
                    continue;
                }

                if (renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                if (!found)
                {
                    bounds = renderer.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the first icon sprite or null. A read failure is logged through DebugOnce under
        /// a fixed key rather than as a warning.
        /// </summary>
        private static Sprite SafeFirstIcon(ItemDrop itemDrop)
        {
            try
            {
                if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                {
                    return null;
                }

                Sprite[] icons = itemDrop.m_itemData.m_shared.m_icons;
                if (icons != null && icons.Length > 0)
                {
                    return icons[0];
                }
            }
            catch (Exception ex)
            {
                ModLog.DebugOnce("servingtray-icon-read", "Building",
                    "Serving tray icon lookup failed: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Holds only non-empty names, though Entries already excludes empty ones.
        /// </summary>
        private HashSet<string> BuildRegisteredNameSet()
        {
            HashSet<string> set = new HashSet<string>(StringComparer.Ordinal);

            for (int index = 0; index < Entries.Length; index++)
            {
                if (!string.IsNullOrEmpty(Entries[index].PrefabName))
                {
                    set.Add(Entries[index].PrefabName);
                }
            }

            return set;
        }

        /// <summary>
        /// Adds one Entry per non-empty name in the given category, keeping order. Null and empty
        /// names are dropped silently.
        /// </summary>
        private static void Register(List<Entry> list, Piece.PieceCategory category, params string[] prefabNames)
        {
            if (list == null || prefabNames == null)
            {
                return;
            }

            for (int index = 0; index < prefabNames.Length; index++)
            {
                string prefabName = prefabNames[index];
                if (!string.IsNullOrEmpty(prefabName))
                {
                    list.Add(new Entry(prefabName, category));
                }
            }
        }

        /// <summary>
        /// Keeps the first entry for each name under ordinal comparison and preserves order.
        /// ApplePie_bal, registered twice under Food, yields one entry. A null list gives an empty
        /// array.
        /// </summary>
        private static Entry[] Deduplicate(List<Entry> list)
        {
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            List<Entry> clean = new List<Entry>(list != null ? list.Count : 0);

            if (list == null)
            {
                return clean.ToArray();
            }

            for (int index = 0; index < list.Count; index++)
            {
                Entry entry = list[index];
                if (string.IsNullOrEmpty(entry.PrefabName))
                {
                    continue;
                }

                if (seen.Add(entry.PrefabName))
                {
                    clean.Add(entry);
                }
            }

            return clean.ToArray();
        }

        /// <summary>
        /// Assigns the template's placement, comfort, station and effect settings. Category, icon,
        /// name, description and resources are not copied here; the caller sets them afterward.
        /// </summary>
        private static void CopyPieceSettings(Piece dst, Piece src)
        {
            if (dst == null || src == null)
            {
                return;
            }

            // Copy Piece fields without touching GameObject.tag / layer.
            dst.m_allowAltGroundPlacement = src.m_allowAltGroundPlacement;
            dst.m_allowedInDungeons = src.m_allowedInDungeons;
            dst.m_allowRotatedOverlap = src.m_allowRotatedOverlap;
            dst.m_blockingPieces = src.m_blockingPieces;
            dst.m_blockRadius = src.m_blockRadius;
            dst.m_canBeRemoved = src.m_canBeRemoved;
            dst.m_canRotate = src.m_canRotate;
            dst.m_clipEverything = src.m_clipEverything;
            dst.m_clipGround = src.m_clipGround;
            dst.m_comfort = src.m_comfort;
            dst.m_comfortGroup = src.m_comfortGroup;
            dst.m_comfortObject = src.m_comfortObject;
            dst.m_connectRadius = src.m_connectRadius;
            dst.m_craftingStation = src.m_craftingStation;
            dst.m_cultivatedGroundOnly = src.m_cultivatedGroundOnly;
            dst.m_groundOnly = src.m_groundOnly;
            dst.m_groundPiece = src.m_groundPiece;
            dst.m_haveCenter = src.m_haveCenter;
            dst.m_inCeilingOnly = src.m_inCeilingOnly;
            dst.m_isUpgrade = src.m_isUpgrade;
            dst.m_mustBeAboveConnected = src.m_mustBeAboveConnected;
            dst.m_mustConnectTo = src.m_mustConnectTo;
            dst.m_waterPiece = src.m_waterPiece;
            dst.m_vegetationGroundOnly = src.m_vegetationGroundOnly;
            dst.m_targetNonPlayerBuilt = src.m_targetNonPlayerBuilt;
            dst.m_spaceRequirement = src.m_spaceRequirement;
            dst.m_placeEffect = src.m_placeEffect;
            dst.m_returnResourceHeightOffset = src.m_returnResourceHeightOffset;
        }

        /// <summary>
        /// m_new, m_worn and m_broken are not copied; the caller points them at the prefab's own
        /// visual root.
        /// </summary>
        private static void CopyWearNTearSettings(WearNTear dst, WearNTear src)
        {
            if (dst == null || src == null)
            {
                return;
            }

            // Copy WearNTear fields without touching GameObject.tag / layer.
            dst.m_ashDamageImmune = src.m_ashDamageImmune;
            dst.m_ashDamageResist = src.m_ashDamageResist;
            dst.m_ashMaterialValue = src.m_ashMaterialValue;
            dst.m_ashDamageTime = src.m_ashDamageTime;
            dst.m_ashroof = src.m_ashroof;
            dst.m_autoCreateFragments = src.m_autoCreateFragments;
            dst.m_biome = src.m_biome;
            dst.m_health = src.m_health;
            dst.m_hitEffect = src.m_hitEffect;
            dst.m_hitNoise = src.m_hitNoise;
            dst.m_minToolTier = src.m_minToolTier;
            dst.m_burnable = src.m_burnable;
            dst.m_destroyedEffect = src.m_destroyedEffect;
            dst.m_switchEffect = src.m_switchEffect;
            dst.m_damages = src.m_damages;
            dst.m_destroyNoise = src.m_destroyNoise;
            dst.m_support = src.m_support;
            dst.m_staticPosition = src.m_staticPosition;
            dst.m_noSupportWear = src.m_noSupportWear;
            dst.m_noRoofWear = src.m_noRoofWear;
        }

        /// <summary>
        /// Replaces the whole m_resources array with a single requirement, dropping any earlier
        /// ones.
        /// </summary>
        private static void SetSingleRequirement(Piece piece, ItemDrop resDrop, int amount, int amountPerLevel, bool recover)
        {
            if (piece == null)
            {
                return;
            }

            Piece.Requirement requirement = new Piece.Requirement
            {
                m_resItem = resDrop,
                m_amount = amount,
                m_amountPerLevel = amountPerLevel,
                m_recover = recover
            };

            piece.m_resources = new Piece.Requirement[] { requirement };
        }

        /// <summary>
        /// Every warning from this class carries this prefix.
        /// </summary>
        private static void Warn(string message)
        {
            ModLog.Warning("RalneZo: ServingTrayBuilder - " + message);
        }
    }
}
