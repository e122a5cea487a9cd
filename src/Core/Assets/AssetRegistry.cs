/*
 * Holds the loaded prefabs, status effects and sprites in static lists grouped by kind, and
 * derives from some of them a deduplicated index of item-drop prefabs. Callers fill the lists,
 * then call RebuildAllItemDropPrefabs so that ContainsOwnedItemPrefabId and AllItemDropPrefabs
 * reflect them. Reset empties every collection, including the derived index. The combined views
 * EquipmentItems and AllStatusEffects read the live lists on each enumeration rather than copying
 * them.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Core.Assets
{
    internal static class AssetRegistry
    {
        /// <summary>
        /// Lazily yields armor, then weapons, then tools. The index loops re-read Count at each
        /// step, so items appended during enumeration are also yielded, where a List enumerator
        /// would throw instead.
        /// </summary>
        internal static IEnumerable<GameObject> EquipmentItems
        {
            get
            {
                for (int i = 0; i < ArmorItems.Count; i++)
                    yield return ArmorItems[i];

                for (int i = 0; i < WeaponItems.Count; i++)
                    yield return WeaponItems[i];

                for (int i = 0; i < ToolItems.Count; i++)
                    yield return ToolItems[i];
            }
        }

        /// <summary>
        /// Answers from the name index built by RebuildAllItemDropPrefabs, so it returns false for
        /// every ID until that has run after the lists are filled. Matching is ordinal and
        /// case-sensitive.
        /// </summary>
        internal static bool ContainsOwnedItemPrefabId(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && AllItemDropPrefabIds.Contains(prefabId);
        }

        /// <summary>
        /// Clearing first stops a rebuild from keeping names of prefabs that are no longer
        /// registered. Sources are scanned in this order and the first prefab with a given name
        /// wins, so an item whose name matches a build piece keeps its Items entry. Only the
        /// combined Items list is scanned here, not the per-kind item lists above it.
        /// </summary>
        internal static void RebuildAllItemDropPrefabs()
        {
            AllItemDropPrefabs.Clear();
            AllItemDropPrefabIds.Clear();

            AddItemDrops(Items);
            AddItemDrops(BuildPieces);
            AddItemDrops(Plants);
            AddItemDrops(Vegetation);
            AddItemDrops(Clutter);
            AddItemDrops(Locations);
            AddItemDrops(Rooms);
            AddItemDrops(Other);
        }

        internal static Sprite GetIcon(string key)
        {
            // Dictionary lookup throws on a null key, so null and empty keys both short-circuit to
            // null, as does an unknown key.
            if (string.IsNullOrEmpty(key))
                return null;

            return ExplicitIcons.TryGetValue(key, out Sprite icon) ? icon : null;
        }

        /// <summary>
        /// Loaded effects come before generated ones, and both lists are read live.
        /// </summary>
        internal static IEnumerable<StatusEffect> AllStatusEffects
        {
            get
            {
                for (int i = 0; i < LoadedStatusEffects.Count; i++)
                    yield return LoadedStatusEffects[i];

                for (int i = 0; i < GeneratedStatusEffects.Count; i++)
                    yield return GeneratedStatusEffects[i];
            }
        }

        private static void AddItemDrops(IEnumerable<GameObject> source)
        {
            if (source == null)
                return;

            foreach (GameObject prefab in source)
            {
                // Skips null or destroyed prefabs, unnamed ones and any without an ItemDrop
                // component; a build piece with no ItemDrop, for example, never enters the index.
                if (prefab == null || string.IsNullOrEmpty(prefab.name) || prefab.GetComponent<ItemDrop>() == null)
                    continue;

                // HashSet.Add returns false for a name already indexed, so the prefab list gets no
                // duplicate and stays in step with the name set.
                if (AllItemDropPrefabIds.Add(prefab.name))
                    AllItemDropPrefabs.Add(prefab);
            }
        }

        internal static readonly List<GameObject> ArmorItems = new List<GameObject>();
        internal static readonly List<GameObject> WeaponItems = new List<GameObject>();
        internal static readonly List<GameObject> ToolItems = new List<GameObject>();
        internal static readonly List<GameObject> MaterialItems = new List<GameObject>();
        internal static readonly List<GameObject> FoodItems = new List<GameObject>();
        internal static readonly List<GameObject> PotionItems = new List<GameObject>();
        internal static readonly List<GameObject> ConsumableItems = new List<GameObject>();
        internal static readonly List<GameObject> RawFoodItems = new List<GameObject>();
        internal static readonly List<GameObject> RawConsumableItems = new List<GameObject>();
        internal static readonly List<GameObject> TrophyItems = new List<GameObject>();
        internal static readonly List<GameObject> MiscItems = new List<GameObject>();
        internal static readonly List<GameObject> Items = new List<GameObject>();

        internal static readonly List<GameObject> BuildPieces = new List<GameObject>();

        internal static readonly List<GameObject> Plants = new List<GameObject>();
        internal static readonly List<GameObject> Vegetation = new List<GameObject>();
        internal static readonly List<GameObject> Clutter = new List<GameObject>();
        internal static readonly List<GameObject> Other = new List<GameObject>();

        internal static readonly List<GameObject> Locations = new List<GameObject>();
        internal static readonly List<GameObject> Rooms = new List<GameObject>();

        internal static readonly List<GameObject> AlchemyVisualTemplates = new List<GameObject>();

        internal static readonly List<GameObject> AllItemDropPrefabs = new List<GameObject>();
        /// <summary>
        /// Ordinal comparer, so names that differ only in case are separate entries.
        /// </summary>
        private static readonly HashSet<string> AllItemDropPrefabIds = new HashSet<string>(StringComparer.Ordinal);

        internal static readonly List<StatusEffect> LoadedStatusEffects = new List<StatusEffect>();
        internal static readonly List<StatusEffect> GeneratedStatusEffects = new List<StatusEffect>();

        internal static readonly List<Sprite> Screens = new List<Sprite>();
        internal static readonly List<Sprite> MinimapIcons = new List<Sprite>();
        internal static readonly Dictionary<string, Sprite> ExplicitIcons = new Dictionary<string, Sprite>(StringComparer.Ordinal);

        /// <summary>
        /// Empties every collection, including the derived item-drop index, so
        /// ContainsOwnedItemPrefabId returns false until the lists are refilled and rebuilt.
        /// </summary>
        internal static void Reset()
        {
            ArmorItems.Clear();
            WeaponItems.Clear();
            ToolItems.Clear();
            MaterialItems.Clear();
            FoodItems.Clear();
            PotionItems.Clear();
            ConsumableItems.Clear();
            RawFoodItems.Clear();
            RawConsumableItems.Clear();
            TrophyItems.Clear();
            MiscItems.Clear();
            Items.Clear();

            BuildPieces.Clear();

            Plants.Clear();
            Vegetation.Clear();
            Clutter.Clear();
            Other.Clear();

            Locations.Clear();
            Rooms.Clear();

            AlchemyVisualTemplates.Clear();
            AllItemDropPrefabs.Clear();
            AllItemDropPrefabIds.Clear();

            LoadedStatusEffects.Clear();
            GeneratedStatusEffects.Clear();

            Screens.Clear();
            MinimapIcons.Clear();
            ExplicitIcons.Clear();
        }
    }
}
