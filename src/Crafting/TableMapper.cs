/*
 * Resolves crafting stations by a friendly alias or a prefab name for recipe setup. Each lookup
 * first makes sure the cache was built from the current ObjectDB's hammer build table. It then
 * tries the cached stations, then the alias's prefab, then the raw name as a prefab. The cache is
 * rebuilt only when the ObjectDB, the hammer's piece table or its piece count changes, and Reset
 * forces the next lookup to rebuild. GetStation adds a logged fallback chain for names that
 * resolve to nothing.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Crafting
{
    public static class TableMapper
    {
        /// <summary>
        /// Cache keyed by alias, ignoring case, and filled by RebuildStations and
        /// RegisterRuntimeStation. A rebuild clears it, so runtime registrations disappear until
        /// they are registered again.
        /// </summary>
        private static readonly Dictionary<string, CraftingStation> Stations =
            new Dictionary<string, CraftingStation>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps each friendly alias to a prefab name. Alias keys ignore case, but RebuildStations
        /// matches the prefab names exactly against the hammer's pieces.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"cauldron", "piece_cauldron"},
                {"workbench", "piece_workbench"},
                {"heavyWorkbench", "piece_heavy_workbench_bal"},
                {"forge", "forge"},
                {"ironworks", "piece_metalworks_bal"},
                {"blackforge", "blackforge"},
                {"stoneCutter", "piece_stonecutter"},
                {"artisian", "piece_artisanstation"},
                {"magetable", "piece_magetable"},
                {"runeforge", "piece_runeforge_bal"},
                {"fletcher", "piece_fletcher_bal"},
                {"grill", "piece_grill_bal"},
                {"meadCauldron", "piece_MeadCauldron"},
                {"shamantable", "piece_shamantable_bal"},
                {"foodtable", "piece_preptable"},
                {"smeltworks", "piece_scrapsmelter_bal"},
                {"upgradeStation", "UpgradeStation"}
            };

        public static CraftingStation cauldron { get { return GetStationOrNull("cauldron"); } }
        public static CraftingStation workbench { get { return GetStationOrNull("workbench"); } }
        public static CraftingStation heavyWorkbench { get { return GetStationOrNull("heavyWorkbench"); } }
        public static CraftingStation forge { get { return GetStationOrNull("forge"); } }
        public static CraftingStation ironworks { get { return GetStationOrNull("ironworks"); } }
        public static CraftingStation blackforge { get { return GetStationOrNull("blackforge"); } }
        public static CraftingStation stoneCutter { get { return GetStationOrNull("stoneCutter"); } }
        public static CraftingStation artisian { get { return GetStationOrNull("artisian"); } }
        public static CraftingStation magetable { get { return GetStationOrNull("magetable"); } }
        public static CraftingStation runeforge { get { return GetStationOrNull("runeforge"); } }
        /// <summary>
        /// tannery has no alias entry, so it is resolved only by searching for a prefab literally
        /// named tannery.
        /// </summary>
        public static CraftingStation tannery { get { return GetStationOrNull("tannery"); } }
        public static CraftingStation fletcher { get { return GetStationOrNull("fletcher"); } }
        public static CraftingStation grill { get { return GetStationOrNull("grill"); } }
        public static CraftingStation meadCauldron { get { return GetStationOrNull("meadCauldron"); } }
        public static CraftingStation shamantable { get { return GetStationOrNull("shamantable"); } }
        public static CraftingStation foodtable { get { return GetStationOrNull("foodtable"); } }
        public static CraftingStation smeltworks { get { return GetStationOrNull("smeltworks"); } }
        public static CraftingStation upgradeStation { get { return GetStationOrNull("upgradeStation"); } }

        private static PieceTable _sourceTable;
        private static ObjectDB _sourceDb;
        /// <summary>
        /// -1 means no source has been recorded. Together with _sourceDb and _sourceTable it forms
        /// the key that lets repeated initialization return early.
        /// </summary>
        private static int _sourcePieceCount = -1;
        private static string _fallbackAlias = "workbench";
        private static bool _initialized;

        public static bool InitializeFromObjectDb(ObjectDB db, string fallbackStationAlias = "workbench")
        {
            if (db == null)
                return false;

            ContentResolver.PrepareObjectDb(db, false);
            GameObject hammer = ContentResolver.FindItemPrefab("Hammer");
            ItemDrop hammerDrop = hammer != null ? hammer.GetComponent<ItemDrop>() : null;
            PieceTable table = hammerDrop != null
                && hammerDrop.m_itemData != null
                && hammerDrop.m_itemData.m_shared != null
                    ? hammerDrop.m_itemData.m_shared.m_buildPieces
                    : null;
            if (table == null || table.m_pieces == null)
                return false;

            int pieceCount = table.m_pieces.Count;
            // The same database, the same table object and the same piece count are taken to mean
            // the cache is current, so nothing is rebuilt.
            if (_initialized && ReferenceEquals(_sourceDb, db) && ReferenceEquals(_sourceTable, table) && _sourcePieceCount == pieceCount)
                return true;

            _sourceDb = db;
            _sourceTable = table;
            _sourcePieceCount = pieceCount;
            _fallbackAlias = string.IsNullOrWhiteSpace(fallbackStationAlias) ? "workbench" : fallbackStationAlias;
            RebuildStations(table.m_pieces);
            _initialized = true;
            return true;
        }

        public static CraftingStation GetStation(string aliasOrPrefabName)
        {
            CraftingStation result = GetStationOrNull(aliasOrPrefabName);
            if (result != null)
                return result;

            // The warning is logged on every miss, and the fallback itself can be null.
            ModLog.Warning("TableMapper - Station '" + aliasOrPrefabName + "' not found. Returning fallback station '" + _fallbackAlias + "'.");
            return GetFallbackStation();
        }

        public static CraftingStation GetStationOrNull(string aliasOrPrefabName)
        {
            if (string.IsNullOrWhiteSpace(aliasOrPrefabName))
                return null;

            // Runs on every lookup; once the cache matches the live ObjectDB this is only a
            // reference and count compare. With no ObjectDB yet, lookups use whatever the cache
            // already holds.
            EnsureInitialized();

            CraftingStation station;
            if (Stations.TryGetValue(aliasOrPrefabName, out station) && station != null)
                return station;

            string mappedPrefab;
            // An alias that missed the cache, for example because its prefab was absent at
            // rebuild, is retried against the live prefab search on each call.
            if (Aliases.TryGetValue(aliasOrPrefabName, out mappedPrefab))
                return ResolveStation(mappedPrefab);

            // Anything else is treated as a prefab name. For example, GetStationOrNull("forge")
            // hits the cache, but "piece_cauldron" is not a cache key and reaches this line.
            return ResolveStation(aliasOrPrefabName);
        }

        public static bool HasStation(string aliasOrPrefabName)
        {
            return GetStationOrNull(aliasOrPrefabName) != null;
        }

        /// <summary>
        /// Registers a station under the given alias or prefab name, replacing any earlier entry.
        /// </summary>
        internal static void RegisterRuntimeStation(string aliasOrPrefabName, CraftingStation station)
        {
            if (string.IsNullOrWhiteSpace(aliasOrPrefabName) || station == null)
                return;

            Stations[aliasOrPrefabName] = station;
        }

        public static CraftingStation GetFallbackStation()
        {
            // Order: the configured alias, then workbench if that differs, then the first non-null
            // cached station the dictionary yields. The result is null only when all three fail.
            CraftingStation station = GetStationOrNull(_fallbackAlias);
            if (station != null)
                return station;

            if (!string.Equals(_fallbackAlias, "workbench", StringComparison.OrdinalIgnoreCase))
            {
                station = GetStationOrNull("workbench");
                if (station != null)
                    return station;
            }

            foreach (var entry in Stations)
            {
                if (entry.Value != null)
                    return entry.Value;
            }

            ModLog.Error("TableMapper - No crafting station is available for fallback.");
            return null;
        }

        public static void Reset()
        {
            _sourceDb = null;
            _sourceTable = null;
            _sourcePieceCount = -1;
            // Aliases and _fallbackAlias are kept, and the next lookup rebuilds from
            // ObjectDB.instance if one exists.
            _initialized = false;
            Stations.Clear();
        }

        private static void EnsureInitialized()
        {
            ObjectDB db = ObjectDB.instance;
            // The current fallback alias is passed through so automatic initialization never
            // resets it to the default.
            if (db != null)
                InitializeFromObjectDb(db, _fallbackAlias);
        }

        private static void RebuildStations(List<GameObject> pieces)
        {
            Stations.Clear();
            if (pieces == null)
                return;

            var byName = new Dictionary<string, GameObject>(StringComparer.Ordinal);
            for (int i = 0; i < pieces.Count; i++)
            {
                GameObject piece = pieces[i];
                // Only the first piece with a given name is indexed; later duplicates are ignored.
                if (piece != null && !string.IsNullOrEmpty(piece.name) && !byName.ContainsKey(piece.name))
                    byName.Add(piece.name, piece);
            }

            foreach (KeyValuePair<string, string> alias in Aliases)
            {
                GameObject go;
                CraftingStation station = null;
                if (byName.TryGetValue(alias.Value, out go) && go != null)
                    station = go.GetComponent<CraftingStation>();

                // The global prefab search still finds a prefab that is outside the hammer's
                // table, so it can be cached as well.
                if (station == null)
                    station = ResolveStation(alias.Value);

                // Aliases that resolve to nothing get no entry, so later lookups retry them.
                if (station != null)
                    Stations[alias.Key] = station;
            }
        }

        private static CraftingStation ResolveStation(string prefabName)
        {
            // Returns null when no prefab of that name exists or when the prefab has no
            // CraftingStation.
            GameObject prefab = ContentResolver.FindPrefab(prefabName);
            return prefab != null ? prefab.GetComponent<CraftingStation>() : null;
        }
    }
}
