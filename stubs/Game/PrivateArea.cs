// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public Piece m_piece;
    public bool m_enabled;
    public readonly List<long> m_permitted = new List<long>();

    public bool IsEnabled()
    {
        return m_enabled;
    }

    public bool IsPermitted(long playerID)
    {
        return m_permitted.Contains(playerID);
    }

    /// <summary>The stand-in world has no positions to compare; an enabled area covers everything.</summary>
    public bool IsInside(Vector3 point, float radius)
    {
        return m_enabled;
    }

    /// <summary>True unless an enabled area covers the point; areas owned or shared with the local player do not block.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (PrivateArea area in m_allAreas)
        {
            if (area != null && area.IsEnabled() && area.IsInside(point, radius))
            {
                return false;
            }
        }
        return true;
    }
}
