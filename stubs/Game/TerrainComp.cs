// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class TerrainComp : MonoBehaviour
{
    public static readonly List<TerrainComp> s_instances = new List<TerrainComp>();

    public int m_width = 64;
    public bool m_initialized;
    public bool m_owner = true;
    public bool[] m_modifiedHeight;
    public float[] m_levelDelta;
    public float[] m_smoothDelta;
    public bool[] m_modifiedPaint;
    public Color[] m_paintMask;
    public int m_saves;

    /// <summary>
    /// The point is ignored in this stub, which returns the first registered instance, whereas the
    /// game looks for the terrain component whose area holds the point.
    /// </summary>
    public static TerrainComp FindTerrainCompiler(Vector3 point)
    {
        return s_instances.Count > 0 ? s_instances[0] : null;
    }

    public bool IsOwner()
    {
        return m_owner;
    }

    public void Save(bool clearModifications)
    {
        m_saves++;
    }
}
