/*
 * Holds the fixed table that pairs each sapling prefab name with the prefab names it may grow
 * into, plus optional grow-time overrides. SaplingService indexes this table by sapling name and
 * applies a matching entry to that prefab's Plant component.
 */
using System.Collections.Generic;

namespace Brivovel.Vegetation;

// Sapling -> rosnace drzewo (Plant.Grow spawnuje losowy m_grownPrefabs).
// Mapuje NOWY sapling na rosnace jego drzewa.
internal static class SaplingCatalog
{
    /// <summary>
    /// All eleven definitions use only the two-argument constructor, so every GrowTime and
    /// GrowTimeMax here is null and each plant keeps its own grow times. A repeated sapling name
    /// would replace the earlier entry in SaplingService's index.
    /// </summary>
    internal static readonly IReadOnlyList<SaplingDefinition> Definitions = new[]
    {
        new SaplingDefinition("sapling_BirchAtumn_bal",
            new[] { "Birch1_aut", "Birch2_aut" }),
        new SaplingDefinition("sapling_TentaRoot_bal",
            new[] { "tentacle_plant_bal" }),
        new SaplingDefinition("sapling_bush_bal",
            new[] { "Bush01" }),
        new SaplingDefinition("sapling_bushPlains_bal",
            new[] { "Bush01_heath" }),
        new SaplingDefinition("sapling_bushPlains2_bal",
            new[] { "Bush02_en" }),
        new SaplingDefinition("sapling_Ygg_bal",
            new[] { "YggaShoot1", "YggaShoot2", "YggaShoot3" }),
        new SaplingDefinition("sapling_wettree_bal",
            new[] { "WetTree1_bal", "WetTree2_bal", "WetTree3_bal" }),
        new SaplingDefinition("sapling_Yew_bal",
            new[] { "YewTree_bal", "YewTreePurple_bal" }),
        new SaplingDefinition("sapling_twisted_bal",
            new[] { "YggaBigShoot_bal" }),
        new SaplingDefinition("sapling_Ashtree2_bal",
            new[] { "AshlandsTree1", "AshlandsTree3", "AshlandsTree4", "AshlandsTree5" }),
        new SaplingDefinition("sapling_Swamp_bal",
            new[] { "SwampTree1" })
    };
}

// Definicja mapowania sapling->drzewa.
// Prefaby referowane po NAZWIE.
// Gdy prefab docelowy nie istnieje -> mapa PELNIE POMINIETA (guard w SaplingService).
internal sealed class SaplingDefinition
{
    internal readonly string SaplingPrefab;
    internal readonly string[] GrownPrefabs;
    /// <summary>
    /// Null means the Plant's value is left untouched; only a set value is written over it.
    /// </summary>
    internal readonly float? GrowTime;
    internal readonly float? GrowTimeMax;

    internal SaplingDefinition(string saplingPrefab, string[] grownPrefabs,
        float? growTime = null, float? growTimeMax = null)
    {
        SaplingPrefab = saplingPrefab;
        // A null list becomes an empty array, so GrownPrefabs.Length can always be read.
        GrownPrefabs = grownPrefabs ?? new string[0];
        GrowTime = growTime;
        GrowTimeMax = growTimeMax;
    }
}
