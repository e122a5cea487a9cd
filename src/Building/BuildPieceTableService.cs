/*
 * Puts this mod's build pieces into the Hammer piece table and points the custom hammers, hoe and
 * cultivator at the tables of the Hammer, Hoe and Cultivator tools. The setup methods only ever
 * add pieces and assign tables. ReconcileRuntime adds or removes the pieces and assigns or clears
 * the custom tools' tables, once through ObjectDB and once through ZNetScene, following the
 * enabled flag. Pieces are matched by prefab name, so duplicates are skipped, and the two hidden
 * legacy names are stripped from a table whenever pieces are added to it. ValidateAuthoredCosts
 * disables enabled pieces whose requirement lists are empty or malformed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Building
{
    internal static class BuildPieceTableService
    {
        /// <summary>
        /// Custom tools are given the same PieceTable object that the vanilla tool holds, not a
        /// copy. Pieces added here therefore show up on every hammer that shares it.
        /// </summary>
        internal static void SetupBuildPiecesScene(ZNetScene scene, IEnumerable<GameObject> buildPieces)
        {
            if (scene == null || scene.m_prefabs == null) return;
            GameObject hammerPrefab = FindScenePrefab(scene, "Hammer");
            PieceTable hammerTable = GetPieceTable(hammerPrefab);
            if (hammerTable != null && hammerTable.m_pieces != null)
            {
                // Index 0 is "Hammer" itself, so the Hammer is reassigned its own table, which
                // changes nothing.
                for (int i = 0; i < HammerNames.Length; i++)
                    AssignPieceTable(FindScenePrefab(scene, HammerNames[i]), hammerTable);
                // The raven prefab is found once per call. AddRange then writes it into each added
                // piece's GuidePoint.
                GameObject ravenPrefab = FindRavenPrefab(scene);
                AddRange(hammerTable.m_pieces, buildPieces, ravenPrefab);
            }

            // The hoe and cultivator assignments run even when the Hammer table was missing. Each
            // one is skipped if its vanilla tool has no table.
            PieceTable hoeTable = GetPieceTable(FindScenePrefab(scene, "Hoe"));
            if (hoeTable != null) AssignPieceTable(FindScenePrefab(scene, "BlackMetalHoe_bal"), hoeTable);
            PieceTable cultivatorTable = GetPieceTable(FindScenePrefab(scene, "Cultivator"));
            if (cultivatorTable != null) AssignPieceTable(FindScenePrefab(scene, "BlackMetalCultivator_bal"), cultivatorTable);
        }

        /// <summary>
        /// Plant pieces go only into the Cultivator table, and no raven is assigned to them.
        /// </summary>
        internal static void SetupPlantPiecesScene(ZNetScene scene, IEnumerable<GameObject> plantPieces)
        {
            if (scene == null || scene.m_prefabs == null) return;
            PieceTable table = GetPieceTable(FindScenePrefab(scene, "Cultivator"));
            if (table == null || table.m_pieces == null) return;
            AddRange(table.m_pieces, plantPieces, null);
        }

        /// <summary>
        /// The ObjectDB pass only adds pieces to the Hammer table. It assigns no tool tables and no
        /// ravens.
        /// </summary>
        internal static void SetupObjectDb(ObjectDB db, IEnumerable<GameObject> buildPieces)
        {
            if (db == null || db.m_items == null) return;
            GameObject hammerPrefab = db.GetItemPrefab("Hammer");
            PieceTable table = GetPieceTable(hammerPrefab);
            if (table == null || table.m_pieces == null) return;
            AddRange(table.m_pieces, buildPieces, null);
        }

        /// <summary>
        /// The input is first deduplicated by name. When enabled is false, the pieces are removed
        /// and every custom tool's table is set to null; for example, HammerIron_bal is left with
        /// no build table.
        /// </summary>
        internal static void ReconcileRuntime(bool enabled, IEnumerable<GameObject> buildPieces)
        {
            List<GameObject> controlled = CollectControlled(buildPieces);

            ObjectDB db = ObjectDB.instance;
            if (db != null)
            {
                GameObject hammerPrefab = db.GetItemPrefab("Hammer");
                PieceTable hammerTable = GetPieceTable(hammerPrefab);
                if (hammerTable != null && hammerTable.m_pieces != null)
                {
                    // The ObjectDB pass adds no ravens. Only the scene pass below looks up a raven
                    // prefab.
                    if (enabled) AddRange(hammerTable.m_pieces, controlled, null);
                    else RemoveRange(hammerTable.m_pieces, controlled);
                }
                ReconcileCustomToolsFromObjectDb(db, enabled, hammerTable);
            }

            ZNetScene scene = ZNetScene.instance;
            if (scene != null)
            {
                GameObject hammerPrefab = FindScenePrefab(scene, "Hammer");
                PieceTable hammerTable = GetPieceTable(hammerPrefab);
                if (hammerTable != null && hammerTable.m_pieces != null)
                {
                    if (enabled) AddRange(hammerTable.m_pieces, controlled, FindRavenPrefab(scene));
                    else RemoveRange(hammerTable.m_pieces, controlled);
                }
                ReconcileCustomToolsFromScene(scene, enabled, hammerTable);
            }
        }

        /// <summary>
        /// A piece is disabled when its requirements are null or empty, or when any entry is null,
        /// has no item, has an amount of 0 or less, or has a negative per-level amount. For
        /// example, one requirement with an amount of 0 disables the whole piece.
        /// </summary>
        internal static void ValidateAuthoredCosts(IEnumerable<GameObject> prefabs, string group)
        {
            if (prefabs == null) return;
            foreach (GameObject prefab in prefabs)
            {
                if (prefab == null) continue;
                Piece piece = prefab.GetComponent<Piece>();
                // Pieces already disabled are skipped, so a second call warns only about pieces
                // that were still enabled.
                if (piece == null || !piece.m_enabled) continue;
                Piece.Requirement[] requirements = piece.m_resources;
                bool valid = requirements != null && requirements.Length > 0;
                if (valid)
                {
                    for (int i = 0; i < requirements.Length; i++)
                    {
                        Piece.Requirement req = requirements[i];
                        if (req == null || req.m_resItem == null || req.m_amount <= 0 || req.m_amountPerLevel < 0)
                        { valid = false; break; }
                    }
                }
                if (valid) continue;
                piece.m_enabled = false;
                // The once-key includes the prefab name, so each disabled prefab logs at most one
                // warning.
                Core.Diagnostics.ModLog.WarningOnce("norlazo-free-build-piece:" + prefab.name, "NORLAZO " + group + " disabled: no valid build requirements: '" + prefab.name + "'.");
            }
        }

        /// <summary>
        /// The first prefab seen with a given name wins, and null or unnamed prefabs are dropped. A
        /// null input gives an empty list.
        /// </summary>
        private static List<GameObject> CollectControlled(IEnumerable<GameObject> buildPieces)
        {
            List<GameObject> result = new List<GameObject>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            if (buildPieces == null) return result;
            foreach (GameObject prefab in buildPieces)
            {
                if (prefab == null || string.IsNullOrEmpty(prefab.name) || !seen.Add(prefab.name)) continue;
                result.Add(prefab);
            }
            return result;
        }

        /// <summary>
        /// Names listed here are removed from any table AddRange touches and are never added from a
        /// source.
        /// </summary>
        private static readonly HashSet<string> HiddenLegacyExtensions = new HashSet<string>(StringComparer.Ordinal)
        {
            "meadketll_ext1_bal",
            "alchemy_ext4_bal"
        };

        /// <summary>
        /// Matching is by name, not by reference, so a different object with the same name is
        /// removed too. The loop runs backwards so that RemoveAt does not shift entries that are
        /// still to be checked. Null entries in the target are kept.
        /// </summary>
        private static void RemoveRange(List<GameObject> target, IEnumerable<GameObject> source)
        {
            if (target == null || source == null) return;
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            foreach (GameObject prefab in source)
                if (prefab != null && !string.IsNullOrEmpty(prefab.name)) names.Add(prefab.name);

            for (int i = target.Count - 1; i >= 0; i--)
            {
                GameObject prefab = target[i];
                if (prefab != null && names.Contains(prefab.name))
                    target.RemoveAt(i);
            }
        }

        /// <summary>
        /// "Hammer" must stay at index 0. The reconcile loops start at 1 so that they never clear
        /// the vanilla Hammer's own table.
        /// </summary>
        private static readonly string[] HammerNames = new string[]
        {
            "Hammer",
            "HammerIron_bal",
            "HammerDverger_bal",
            "HammerBlackmetal_bal"
        };

        private static void ReconcileCustomToolsFromObjectDb(ObjectDB db, bool enabled, PieceTable hammerTable)
        {
            if (db == null) return;
            for (int i = 1; i < HammerNames.Length; i++)
                AssignPieceTableOrClear(db.GetItemPrefab(HammerNames[i]), enabled ? hammerTable : null);

            // When the flag is off, null is passed, which clears the custom hoe and cultivator
            // tables rather than leaving them alone.
            PieceTable hoeTable = enabled ? GetPieceTable(db.GetItemPrefab("Hoe")) : null;
            PieceTable cultivatorTable = enabled ? GetPieceTable(db.GetItemPrefab("Cultivator")) : null;
            AssignPieceTableOrClear(db.GetItemPrefab("BlackMetalHoe_bal"), hoeTable);
            AssignPieceTableOrClear(db.GetItemPrefab("BlackMetalCultivator_bal"), cultivatorTable);
        }

        private static void ReconcileCustomToolsFromScene(ZNetScene scene, bool enabled, PieceTable hammerTable)
        {
            if (scene == null) return;
            for (int i = 1; i < HammerNames.Length; i++)
                AssignPieceTableOrClear(FindScenePrefab(scene, HammerNames[i]), enabled ? hammerTable : null);

            PieceTable hoeTable = enabled ? GetPieceTable(FindScenePrefab(scene, "Hoe")) : null;
            PieceTable cultivatorTable = enabled ? GetPieceTable(FindScenePrefab(scene, "Cultivator")) : null;
            AssignPieceTableOrClear(FindScenePrefab(scene, "BlackMetalHoe_bal"), hoeTable);
            AssignPieceTableOrClear(FindScenePrefab(scene, "BlackMetalCultivator_bal"), cultivatorTable);
        }

        /// <summary>
        /// Unlike AssignPieceTable, this accepts a null table and writes it, which is how tools are
        /// cleared.
        /// </summary>
        private static void AssignPieceTableOrClear(GameObject tool, PieceTable table)
        {
            if (tool == null) return;
            ItemDrop itemDrop = tool.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return;
            itemDrop.m_itemData.m_shared.m_buildPieces = table;
        }

        /// <summary>
        /// The method first builds a set of the names already present, then strips the hidden names
        /// from the target, walking backwards so removals are safe. Each source piece is then
        /// appended only if its name is new. For example, a target holding "piece_a" and
        /// "alchemy_ext4_bal", given "piece_a" and "piece_b", ends as "piece_a" and "piece_b".
        /// </summary>
        private static void AddRange(List<GameObject> target, IEnumerable<GameObject> source, GameObject ravenPrefab)
        {
            if (target == null || source == null) return;
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < target.Count; i++)
            {
                GameObject prefab = target[i];
                if (prefab != null && !string.IsNullOrEmpty(prefab.name)) names.Add(prefab.name);
            }
            for (int i = target.Count - 1; i >= 0; i--)
            {
                GameObject prefab = target[i];
                if (prefab != null && HiddenLegacyExtensions.Contains(prefab.name))
                {
                    // Dropping the name keeps the set in step with the list after the removal.
                    names.Remove(prefab.name);
                    target.RemoveAt(i);
                }
            }
            foreach (GameObject prefab in source)
            {
                if (prefab == null || string.IsNullOrEmpty(prefab.name) || HiddenLegacyExtensions.Contains(prefab.name)) continue;
                // The raven is written before the duplicate check, so pieces that are already in
                // the table still get it updated.
                if (ravenPrefab != null) AssignRaven(prefab, ravenPrefab);
                if (names.Add(prefab.name)) target.Add(prefab);
            }
        }

        /// <summary>
        /// A null table is ignored here, so setup can never clear a tool's table.
        /// </summary>
        private static void AssignPieceTable(GameObject tool, PieceTable table)
        {
            if (tool == null || table == null) return;
            ItemDrop itemDrop = tool.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return;
            itemDrop.m_itemData.m_shared.m_buildPieces = table;
        }

        /// <summary>
        /// This returns null when the tool has no ItemDrop or no shared item data, and callers
        /// treat that as no table.
        /// </summary>
        private static PieceTable GetPieceTable(GameObject tool)
        {
            if (tool == null) return null;
            ItemDrop itemDrop = tool.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return null;
            return itemDrop.m_itemData.m_shared.m_buildPieces;
        }

        /// <summary>
        /// It looks for a prefab named "Ravens" first. Failing that, it takes the raven prefab from
        /// the GuidePoint child of piece_workbench, and returns null if either one is missing.
        /// </summary>
        private static GameObject FindRavenPrefab(ZNetScene scene)
        {
            GameObject direct = FindScenePrefab(scene, "Ravens");
            if (direct != null) return direct;
            GameObject workbench = FindScenePrefab(scene, "piece_workbench");
            Transform child = workbench != null ? workbench.transform.Find("GuidePoint") : null;
            GuidePoint guidePoint = child != null ? child.GetComponent<GuidePoint>() : null;
            return guidePoint != null ? guidePoint.m_ravenPrefab : null;
        }

        /// <summary>
        /// Only pieces with a child named "GuidePoint" that carries a GuidePoint component are
        /// changed. Others are left untouched.
        /// </summary>
        private static void AssignRaven(GameObject prefab, GameObject ravenPrefab)
        {
            if (prefab == null || ravenPrefab == null) return;
            Transform child = prefab.transform.Find("GuidePoint");
            GuidePoint guidePoint = child != null ? child.GetComponent<GuidePoint>() : null;
            if (guidePoint != null) guidePoint.m_ravenPrefab = ravenPrefab;
        }

        /// <summary>
        /// Lookup goes in three steps: the runtime registry cache, then the scene's table keyed by
        /// the hashed name, then a linear scan comparing exact names. A null scene returns null
        /// even if the cache holds the name.
        /// </summary>
        private static GameObject FindScenePrefab(ZNetScene scene, string name)
        {
            if (scene == null || string.IsNullOrEmpty(name)) return null;
            GameObject cached = Core.Runtime.RuntimeRegistry.Prefabs.Find(name);
            if (cached != null) return cached;
            GameObject result;
            // The result != null test sends a hashed entry that maps to a null object on to the
            // linear scan.
            if (scene.m_namedPrefabs != null && scene.m_namedPrefabs.TryGetValue(Core.Compatibility.BrivovelHashCompat.StableHash(name), out result) && result != null)
                return result;
            if (scene.m_prefabs == null) return null;
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab != null && prefab.name == name) return prefab;
            }
            return null;
        }
    }
}
