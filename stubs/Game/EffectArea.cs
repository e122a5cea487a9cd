// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64,
        PrivateProperty = 128
    }

    public static readonly List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;

    /// <summary>The stand-in world has no positions to compare; any live area of the type counts.</summary>
    public static EffectArea IsPointInsideArea(Vector3 point, Type type, float radius = 0f)
    {
        foreach (EffectArea area in s_allAreas)
        {
            if (area != null && (area.m_type & type) != 0)
            {
                return area;
            }
        }
        return null;
    }
}
