// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public Piece m_piece;
    public float m_radius = 10f;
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

    /// <summary>The area reaches its radius around the ward on the ground plane, whatever the height.</summary>
    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 offset = point - transform.position;
        offset.y = 0f;
        return offset.magnitude < m_radius + radius;
    }

    /// <summary>True unless an enabled area covers the point; areas owned or shared with the local player do not block.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long playerID = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        foreach (PrivateArea area in m_allAreas)
        {
            if (area != null && area.IsEnabled() && area.IsInside(point, radius)
                && (area.m_piece == null || area.m_piece.GetCreator() != playerID) && !area.IsPermitted(playerID))
            {
                return false;
            }
        }
        return true;
    }
}
