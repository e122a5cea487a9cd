/*
 * Keeps a fixed table of vegetation entries keyed by prefab name and adds each matching entry to a
 * VegetationRegistry the first time a prefab with that name is offered. Register works on one
 * object; RegisterFromScene walks every name in the table and looks up the prefab in ZNetScene.
 * The name-to-entries map is built lazily from the table on first use and then cached. A shared
 * set of handled names makes repeated calls do nothing until ResetRuntimeState clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Vegetation
{
    public static partial class CustomVegetationDefinitions
    {
        /// <summary>
        /// Names already passed to Register. Comparison is ordinal, so "Shrub_junk" and
        /// "shrub_junk" count as different names.
        /// </summary>
        private static readonly HashSet<string> RegisteredPrefabs = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Null until EntryMap is first read. After that it holds the grouped table for the life of
        /// the process.
        /// </summary>
        private static Dictionary<string, List<Entry>> _entryMap;

        /// <summary>
        /// Each Entry's first argument is the prefab name it is filed under in EntryMap. All names
        /// here are distinct, so each list in the map currently holds one entry. Several rows
        /// repeat the same numbers under different names.
        /// </summary>
        private static readonly Entry[] Entries =
        {
            new Entry("shrub_reed_2",        0, 1500f, 0.006f, 1f,    0.30f, 0.30f, 3.00f, 20f, 180f,
                        Pair(28f, 0.16f, 58f, 0.34f), Pair(0f, 0.08f, 5f, 0.10f), Pair(150f, 0.28f, 600f, 0.06f),
                        Pair(1f, 3f, 0.12f)),

            new Entry("Shrub_junk",          0, 1300f, 0.005f, 0.85f,0.40f, 0.40f, 2.40f, 8f, 135f,
                        Pair(18f, 0.03f, 38f, 0.40f), Pair(3f, 0.15f, 9f, 0.16f), Pair(140f, 0.32f, 600f, 0.10f),
                        Pair(1f, 3f, 0.12f)),

            new Entry("Shrub_junk2",         0, 1800f, 0.004f, 0.75f,0.35f, 0.35f, 3.00f, 16f, 165f,
                        Pair(30f, 0.16f, 60f, 0.20f), Pair(5f, 0.15f, 14f, 0.24f), Pair(160f, 0.40f, 600f, 0.12f),
                        Pair(2f, 10f, 0.08f)),

            new Entry("Bush_yellow_flowers", 0, 1600f, 0.005f, 0.9f, 0.35f, 0.35f, 3.00f, 18f, 195f,
                        Pair(35f, 0.10f, 60f, 0.24f), Pair(8f, 0.02f, 22f, 0.28f), Pair(180f, 0.38f, 600f, 0.14f),
                        Pair(2f, 8f, 0.12f)),

            new Entry("Shrub_junk3",         0, 1300f, 0.0045f, 0.8f,0.35f, 0.35f, 2.70f, 14f, 150f,
                        Pair(25f, 0.16f, 55f, 0.30f), Pair(4f, 0.15f, 12f, 0.22f), Pair(150f, 0.32f, 600f, 0.10f),
                        Pair(1.5f, 7f, 0.08f)),

            new Entry("JudgeSwordGrass2",    0, 1700f, 0.006f, 0.95f,0.25f, 0.25f, 2.60f, 14f, 185f,
                        Pair(24f, 0.26f, 55f, 0.26f), Pair(0f, 0.05f, 4f, 0.08f), Pair(150f, 0.20f, 600f, 0.05f),
                        Pair(3f, 10f, 0.14f)),

            new Entry("JudgeSwordGrass",     0, 1900f, 0.005f, 0.9f, 0.25f, 0.26f, 3.00f, 22f, 200f,
                        Pair(32f, 0.24f, 60f, 0.20f), Pair(4f, 0.05f, 16f, 0.20f), Pair(170f, 0.26f, 600f, 0.06f),
                        Pair(3f, 12f, 0.14f)),

            new Entry("Neon_pink_flowers",       0, 1800f, 0.005f, 0.8f, 0.40f, 0.40f, 2.40f, 12f, 170f,
                        Pair(30f, 0.10f, 55f, 0.22f), Pair(6f, 0.05f, 14f, 0.30f), Pair(170f, 0.40f, 600f, 0.12f),
                        Pair(1.5f, 6f, 0.10f)),

            new Entry("Bush_red_flowers",        0, 1800f, 0.005f, 0.85f,0.40f, 0.40f, 2.40f, 12f, 170f,
                        Pair(30f, 0.10f, 55f, 0.22f), Pair(6f, 0.05f, 14f, 0.30f), Pair(170f, 0.40f, 600f, 0.12f),
                        Pair(1.5f, 6f, 0.10f)),

            new Entry("Bush_purple_flowers",     0, 1800f, 0.005f, 0.85f,0.40f, 0.40f, 2.40f, 12f, 170f,
                        Pair(30f, 0.10f, 55f, 0.22f), Pair(6f, 0.05f, 14f, 0.30f), Pair(170f, 0.40f, 600f, 0.12f),
                        Pair(1.5f, 6f, 0.10f)),

            new Entry("Bush_pink_flowers",       0, 1800f, 0.005f, 0.85f,0.40f, 0.40f, 2.40f, 12f, 170f,
                        Pair(30f, 0.10f, 55f, 0.22f), Pair(6f, 0.05f, 14f, 0.30f), Pair(170f, 0.40f, 600f, 0.12f),
                        Pair(1.5f, 6f, 0.10f)),

            new Entry("meadows_field_grass02_2",
                        0, 1500f, 0.006f, 1f,    0.30f, 0.30f, 3.00f, 20f, 180f,
                        Pair(28f, 0.16f, 58f, 0.34f), Pair(0f, 0.08f, 5f, 0.10f), Pair(150f, 0.28f, 600f, 0.06f),
                        Pair(1f, 3f, 0.12f)),

            new Entry("meadows_field_grass02",
                        0, 1300f, 0.005f, 0.85f,0.40f, 0.40f, 2.40f, 8f, 135f,
                        Pair(18f, 0.03f, 38f, 0.40f), Pair(3f, 0.15f, 9f, 0.16f), Pair(140f, 0.32f, 600f, 0.10f),
                        Pair(1f, 3f, 0.12f)),

            new Entry("meadows_field_grass01",
                        0, 1800f, 0.004f, 0.75f,0.35f, 0.35f, 3.00f, 16f, 165f,
                        Pair(30f, 0.16f, 60f, 0.20f), Pair(5f, 0.15f, 14f, 0.24f), Pair(160f, 0.40f, 600f, 0.12f),
                        Pair(2f, 10f, 0.08f)),

            new Entry("meadows_field_grass01_2",
                        0, 1600f, 0.005f, 0.9f, 0.35f, 0.35f, 3.00f, 18f, 195f,
                        Pair(35f, 0.10f, 60f, 0.24f), Pair(8f, 0.02f, 22f, 0.28f), Pair(180f, 0.38f, 600f, 0.14f),
                        Pair(2f, 8f, 0.12f)),

            new Entry("mountain_field_grass01_2",
                        0, 1300f, 0.0045f, 0.8f,0.35f, 0.35f, 2.70f, 14f, 150f,
                        Pair(25f, 0.16f, 55f, 0.30f), Pair(4f, 0.15f, 12f, 0.22f), Pair(150f, 0.32f, 600f, 0.10f),
                        Pair(1.5f, 7f, 0.08f)),

            new Entry("plain_field_grass01_3",
                        0, 1700f, 0.006f, 0.95f,0.25f, 0.25f, 2.60f, 14f, 185f,
                        Pair(24f, 0.26f, 55f, 0.26f), Pair(0f, 0.05f, 4f, 0.08f), Pair(150f, 0.20f, 600f, 0.05f),
                        Pair(3f, 10f, 0.14f)),

            new Entry("plain_field_grass01_2",
                        0, 1900f, 0.005f, 0.9f, 0.25f, 0.26f, 3.00f, 22f, 200f,
                        Pair(32f, 0.24f, 60f, 0.20f), Pair(4f, 0.05f, 16f, 0.20f), Pair(170f, 0.26f, 600f, 0.06f),
                        Pair(3f, 12f, 0.14f)),

            new Entry("plain_field_grass01",
                        0, 1800f, 0.005f, 0.8f, 0.40f, 0.40f, 2.40f, 12f, 170f,
                        Pair(30f, 0.10f, 55f, 0.22f), Pair(6f, 0.05f, 14f, 0.30f), Pair(170f, 0.40f, 600f, 0.12f),
                        Pair(1.5f, 6f, 0.10f)),
        };

        public static void Register(GameObject obj, VegetationRegistry registry)
        {
            // A null registry returns before the name is recorded, so a later call with a valid
            // registry can still register this object.
            if (obj == null || registry == null || string.IsNullOrEmpty(obj.name)) return;
            // The name is recorded before the table lookup. A name with no entries is therefore
            // also remembered and skipped on later calls. A name must match a table key exactly,
            // so for example a name with an added suffix finds nothing.
            if (!RegisteredPrefabs.Add(obj.name)) return;
            if (!EntryMap.TryGetValue(obj.name, out List<Entry> entries)) return;

            // Entries are added in table order, each built by Create from this object.
            for (int i = 0; i < entries.Count; i++)
                registry.Add(entries[i].Create(obj));
        }

        /// <summary>
        /// Registers every table name that has not yet been handled, using the prefab the scene
        /// provides for that name.
        /// </summary>
        public static void RegisterFromScene(VegetationRegistry registry)
        {
            // Returns before EntryMap is touched if there is no scene to search.
            if (registry == null || ZNetScene.instance == null) return;

            foreach (KeyValuePair<string, List<Entry>> kvp in EntryMap)
            {
                // Names handled by an earlier Register call are skipped without a scene lookup.
                if (RegisteredPrefabs.Contains(kvp.Key)) continue;
                GameObject prefab = FindScenePrefab(kvp.Key);
                // If no prefab is found, the name stays unrecorded, so a later call can retry it
                // once the scene has that prefab.
                if (prefab != null) Register(prefab, registry);
            }
        }

        /// <summary>
        /// Clears only the handled-name set. The cached map stays, since it is built from the fixed
        /// table, and every prefab can then be registered again.
        /// </summary>
        internal static void ResetRuntimeState()
        {
            RegisteredPrefabs.Clear();
        }

        /// <summary>
        /// Returns the prefab for an exact name, or null when there is no scene or no match.
        /// </summary>
        private static GameObject FindScenePrefab(string name)
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null) return null;

            // The scene's own lookup is tried first. The list scan below runs only when GetPrefab
            // gives nothing.
            GameObject prefab = scene.GetPrefab(name);
            if (prefab != null) return prefab;
            if (scene.m_prefabs == null) return null;

            // Linear scan with ordinal string equality. Null slots are skipped, and the first
            // object whose name matches wins.
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject candidate = scene.m_prefabs[i];
                if (candidate != null && candidate.name == name) return candidate;
            }

            return null;
        }

        /// <summary>
        /// Groups the table entries by prefab name, keeping table order inside each list. For
        /// example, two rows named "Shrub_junk" would give one key whose list holds both rows,
        /// first row first.
        /// </summary>
        private static Dictionary<string, List<Entry>> BuildEntryMap()
        {
            var map = new Dictionary<string, List<Entry>>(StringComparer.Ordinal);
            for (int i = 0; i < Entries.Length; i++)
            {
                Entry entry = Entries[i];
                if (!map.TryGetValue(entry.Prefab, out List<Entry> list))
                {
                    list = new List<Entry>();
                    map.Add(entry.Prefab, list);
                }

                list.Add(entry);
            }

            return map;
        }

        /// <summary>
        /// Builds the map on first access and returns the cached instance afterwards.
        /// </summary>
        private static Dictionary<string, List<Entry>> EntryMap => _entryMap ?? (_entryMap = BuildEntryMap());

    }
}
