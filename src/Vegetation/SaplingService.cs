/*
 * Rewrites a sapling prefab's Plant component from the catalog. ApplySingle looks the prefab's
 * name up in an index built once from SaplingCatalog, resolves every grown prefab name, and only
 * then writes the array and any grow-time overrides.
 */
using System.Collections.Generic;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation;

// Ustawia Plant.m_grownPrefabs dla zdefiniowanych saplingow + opcjonalny growTime.
internal static class SaplingService
{
    internal static void ApplySingle(PrefabEditContext context)
    {
        if (context == null || context.Prefab == null) return;
        if (!ByPrefab.TryGetValue(context.Name, out SaplingDefinition def))
        {
            return;
        }

        Plant plant = context.Get<Plant>();
        if (plant == null) return;

        // Names are resolved into a fresh array first, and the Plant is written only after all of
        // them resolve, so one unknown name leaves the Plant exactly as it was.
        GameObject[] grownArr = new GameObject[def.GrownPrefabs.Length];
        for (int i = 0; i < grownArr.Length; i++)
        {
            grownArr[i] = context.Find(def.GrownPrefabs[i]);
            if (grownArr[i] == null)
            {
                return;
            }
        }

        plant.m_grownPrefabs = grownArr;
        if (def.GrowTime.HasValue) plant.m_growTime = def.GrowTime.Value;
        if (def.GrowTimeMax.HasValue) plant.m_growTimeMax = def.GrowTimeMax.Value;
    }

    private static Dictionary<string, SaplingDefinition> BuildIndex()
    {
        Dictionary<string, SaplingDefinition> map = new Dictionary<string, SaplingDefinition>();
        foreach (SaplingDefinition def in SaplingCatalog.Definitions)
        {
            // Indexer assignment: a repeated sapling name keeps the last definition instead of
            // throwing.
            map[def.SaplingPrefab] = def;
        }
        return map;
    }

    private static readonly Dictionary<string, SaplingDefinition> ByPrefab = BuildIndex();
}
