/*
 * Turns an item into a display quality level from 0 to 4 and a matching star string. The item's
 * drop prefab name is parsed once into a cached identity: a "Perfect…_bal" prefab counts as level
 * 1 and is flagged as perfect, and name patterns give a potency rank. Items with neither fall back
 * to their upgrade quality when they can be upgraded. The cache is a ConditionalWeakTable, so
 * entries do not keep prefab objects alive.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Brivovel.Features.Interface
{
    internal static class ItemDisplayQuality
    {
        /// <summary>
        /// Swaps in an empty table so every later lookup parses the prefab name again.
        /// </summary>
        internal static void ResetPrefabNameCache() { PrefabNames = new ConditionalWeakTable<GameObject, PrefabIdentity>(); }

        internal static int Get(ItemDrop.ItemData item) { bool ignored; return Get(item, out ignored); }

        /// <summary>
        /// Priority is perfect, then potency, then upgrade level. An upgradeable item reporting
        /// quality 0 still shows 1, and a non-upgradeable item with no name match shows 0.
        /// </summary>
        internal static int Get(ItemDrop.ItemData item, out bool perfect)
        {
            perfect = false;
            if (item == null || item.m_shared == null) return 0;

            PrefabIdentity identity = GetIdentity(item);
            if (identity != null)
            {
                perfect = identity.Perfect;
                if (perfect) return 1;
                if (identity.Potency > 0) return identity.Potency;
            }

            if (item.m_shared.m_maxQuality > 1) return Mathf.Max(1, item.m_quality);
            return 0;
        }

        internal static bool IsPerfect(ItemDrop.ItemData item) { PrefabIdentity identity = GetIdentity(item); return identity != null && identity.Perfect; }
        private static bool IsPerfect(string prefabId) { return !string.IsNullOrEmpty(prefabId) && prefabId.StartsWith("Perfect", System.StringComparison.Ordinal) && prefabId.EndsWith("_bal", System.StringComparison.Ordinal); }

        internal static string GetStars(ItemDrop.ItemData item) { return RenderStars(Get(item)); }

        /// <summary>
        /// Out-of-range values are clamped, so 7 renders four stars and a negative value renders
        /// nothing.
        /// </summary>
        internal static string RenderStars(int quality)
        {
            switch (Mathf.Clamp(quality, 0, 4))
            {
                case 1: return "★";
                case 2: return "★★";
                case 3: return "★★★";
                case 4: return "★★★★";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins; a name ending in "Potion_bal" that starts
        /// with "Major" gives 3.
        /// </summary>
        private static int GetPotencyRank(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId)) return 0;
            if (prefabId.StartsWith("Minor") && prefabId.EndsWith("Potion_bal")) return 1;
            if (prefabId.StartsWith("Medium") && prefabId.EndsWith("Potion_bal")) return 2;
            if (prefabId.StartsWith("Major") && prefabId.EndsWith("Potion_bal")) return 3;
            if (prefabId.StartsWith("Majestic") && prefabId.EndsWith("Potion_bal")) return 4;
            if (prefabId.StartsWith("Oil_Weak_")) return 1;
            if (prefabId.StartsWith("Oil_Strong_")) return 2;
            if (prefabId.StartsWith("Tonic") && prefabId.EndsWith("_bal")) return 2;
            if (prefabId.StartsWith("Flask") && prefabId.EndsWith("_bal")) return 3;
            if (prefabId.StartsWith("BossElixir") && prefabId.EndsWith("_bal")) return 4;
            return 0;
        }

        private static ConditionalWeakTable<GameObject, PrefabIdentity> PrefabNames = new ConditionalWeakTable<GameObject, PrefabIdentity>();
        /// <summary>
        /// Kept in a static field so GetValue does not allocate a new delegate on each lookup.
        /// </summary>
        private static readonly ConditionalWeakTable<GameObject, PrefabIdentity>.CreateValueCallback PrefabIdentityFactory = ResolvePrefabIdentity;

        private sealed class PrefabIdentity
        {
            internal bool Perfect;
            internal int Potency;
        }

        private static PrefabIdentity ResolvePrefabIdentity(GameObject prefab)
        {
            // Falls back to the object's own name when the prefab-name helper returns nothing.
            string name = Utils.GetPrefabName(prefab);
            if (string.IsNullOrEmpty(name)) name = prefab.name;
            return new PrefabIdentity { Perfect = IsPerfect(name), Potency = GetPotencyRank(name) };
        }

        private static PrefabIdentity GetIdentity(ItemDrop.ItemData item)
        {
            // Items without a drop prefab get no identity, so Get uses only their upgrade quality.
            if (item == null || item.m_dropPrefab == null) return null;
            return PrefabNames.GetValue(item.m_dropPrefab, PrefabIdentityFactory);
        }

    }
}
