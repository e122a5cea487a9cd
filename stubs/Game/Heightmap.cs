// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
        All = 895
    }

    [Flags]
    public enum BiomeArea
    {
        Edge = 1,
        Median = 2,
        Everything = 3
    }

    public static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public Biome m_biome = Biome.Meadows;

    public static Heightmap FindHeightmap(Vector3 point)
    {
        return s_heightmaps.Count > 0 ? s_heightmaps[0] : null;
    }

    public static Biome FindBiome(Vector3 point)
    {
        Heightmap heightmap = FindHeightmap(point);
        return heightmap != null ? heightmap.m_biome : Biome.None;
    }
}
