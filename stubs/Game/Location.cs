// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class Location : MonoBehaviour
{
    public static readonly List<Location> m_allLocations = new List<Location>();

    public string m_discoverLabel = "";

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_allLocations.Add(this);
    }

    /// <summary>The stand-in world has no positions to compare; the latest live location is answered.</summary>
    public static Location GetLocation(Vector3 point, bool checkDungeons = true)
    {
        for (int i = m_allLocations.Count - 1; i >= 0; i--)
        {
            if (m_allLocations[i] != null)
            {
                return m_allLocations[i];
            }
        }
        return null;
    }
}
