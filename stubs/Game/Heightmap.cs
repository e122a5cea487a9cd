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

    /// <summary>Every live heightmap; the stand-in world holds at most what the host adds here.</summary>
    public static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public Biome m_biome = Biome.Meadows;
    public int m_width = 32;
    public float m_scale = 1f;
    public bool m_cleared;
    public Color m_paintMask;

    /// <summary>
    /// Ignores point and gives the first registered heightmap's biome, unlike the game, which looks
    /// up the biome at the point.
    /// </summary>
    public static Biome FindBiome(Vector3 point)
    {
        return s_heightmaps.Count > 0 && s_heightmaps[0] != null ? s_heightmaps[0].m_biome : Biome.None;
    }

    /// <summary>
    /// Adds every registered heightmap whatever the point and radius.
    /// </summary>
    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        foreach (Heightmap heightmap in s_heightmaps)
        {
            if (heightmap != null && !heightmaps.Contains(heightmap))
            {
                heightmaps.Add(heightmap);
            }
        }
    }

    public Color GetPaintMask(Vector3 point)
    {
        return m_paintMask;
    }

    public bool IsCleared(Vector3 point)
    {
        return m_cleared;
    }

    public void WorldToVertex(Vector3 point, out int x, out int y)
    {
        x = m_width / 2;
        y = m_width / 2;
    }

    public void WorldToVertexMask(Vector3 point, out int x, out int y)
    {
        x = m_width / 2;
        y = m_width / 2;
    }

    public void Poke(float delay, bool forceUpdate)
    {
    }
}
