/*
 * Looks up item prefabs and other prefabs by exact name, caching ObjectDB items in a name
 * dictionary. The cache is rebuilt whenever the ObjectDB instance, its m_items list reference or
 * that list's count differs from what was last indexed. FindPrefab tries the mod's RuntimeRegistry
 * first, then ObjectDB items, then ZNetScene's hash-keyed named prefabs. Reset drops all cached
 * state.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;

namespace Brivovel.Core.Runtime
{
    /// <summary>
    /// Resolves prefabs after ObjectDB and ZNetScene exist.
    /// </summary>
    internal static class ContentResolver
    {
        private static ObjectDB _db;
        private static List<UnityEngine.GameObject> _itemList;
        /// <summary>
        /// -1 never equals a real count, so the first check after Reset always rebuilds, even for
        /// an empty list.
        /// </summary>
        private static int _itemCount = -1;
        private static readonly Dictionary<string, UnityEngine.GameObject> Items
            = new Dictionary<string, UnityEngine.GameObject>(StringComparer.Ordinal);

        internal static void PrepareObjectDb(ObjectDB db, bool force = false)
        {
            if (db == null)
                return;

            // Example: another caller appends an item to the same m_items list, raising the count
            // from 120 to 121, so rebuild is true even though db and list are unchanged.
            bool rebuild = force || _db != db || !ReferenceEquals(_itemList, db.m_items) || _itemCount != (db.m_items != null ? db.m_items.Count : 0);
            _db = db;
            if (rebuild)
                RebuildItems(db);
        }

        internal static UnityEngine.GameObject FindItemPrefab(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId))
                return null;

            // When PrepareObjectDb was never called, the current ObjectDB.instance is used and
            // indexed on demand.
            ObjectDB db = _db ?? ObjectDB.instance;
            if (db != null)
            {
                int count = db.m_items != null ? db.m_items.Count : 0;
                if (!ReferenceEquals(_db, db) || !ReferenceEquals(_itemList, db.m_items) || _itemCount != count)
                {
                    PrepareObjectDb(db);
                }

                // The live ObjectDB result wins over the cache, and the cache entry is refreshed
                // so the fallback below returns this object later.
                UnityEngine.GameObject live = db.GetItemPrefab(prefabId);
                if (live != null)
                {
                    UnityEngine.GameObject cached;
                    if (!Items.TryGetValue(prefabId, out cached) || !ReferenceEquals(cached, live))
                        Items[prefabId] = live;
                    return live;
                }
            }

            UnityEngine.GameObject item;
            // Reached when no ObjectDB exists or it lacks the item. The Unity null check drops
            // cached objects that have since been destroyed.
            return Items.TryGetValue(prefabId, out item) && item != null ? item : null;
        }

        internal static ItemDrop FindItemDrop(string prefabId)
        {
            UnityEngine.GameObject item = FindItemPrefab(prefabId);
            return item != null ? item.GetComponent<ItemDrop>() : null;
        }

        internal static UnityEngine.GameObject FindPrefab(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId))
                return null;

            // A prefab registered by this mod shadows an ObjectDB item of the same name.
            UnityEngine.GameObject local = RuntimeRegistry.Prefabs.Find(prefabId);
            if (local != null)
                return local;

            UnityEngine.GameObject item = FindItemPrefab(prefabId);
            if (item != null)
                return item;

            ZNetScene scene = ZNetScene.instance;
            if (scene != null && scene.m_namedPrefabs != null)
            {
                int hash = BrivovelHashCompat.StableHash(prefabId);
                if (scene.m_namedPrefabs.TryGetValue(hash, out local) && local != null)
                    return local;
            }

            return null;
        }

        internal static Piece.Requirement CreateRequirement(string prefabId, int amount, int amountPerLevel = 0, bool recover = true)
        {
            ItemDrop resource = FindItemDrop(prefabId);
            // Yields null instead of a requirement with no item, so callers must skip null.
            if (resource == null)
                return null;

            return new Piece.Requirement
            {
                m_resItem = resource,
                m_amount = amount,
                m_amountPerLevel = amountPerLevel,
                m_recover = recover
            };
        }

        internal static void Reset()
        {
            _db = null;
            _itemList = null;
            _itemCount = -1;
            Items.Clear();
        }

        private static void RebuildItems(ObjectDB db)
        {
            Items.Clear();
            _itemList = db.m_items;
            _itemCount = _itemList != null ? _itemList.Count : 0;
            if (_itemList == null)
                return;

            for (int i = 0; i < _itemList.Count; i++)
            {
                UnityEngine.GameObject item = _itemList[i];
                // The first object with a given name is kept, and later same-named entries are
                // ignored.
                if (item != null && !string.IsNullOrEmpty(item.name) && !Items.ContainsKey(item.name))
                    Items.Add(item.name, item);
            }
        }
    }
}
