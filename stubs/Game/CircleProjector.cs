// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class CircleProjector : MonoBehaviour
{
    public float m_radius = 5f;
    public int m_nrOfSegments = 20;
    public readonly List<float> m_segmentAngles = new List<float>();

    /// <summary>
    /// This stub only stores angles, whereas the game places segment objects.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void CreateSegments()
    {
        m_segmentAngles.Clear();
        for (int i = 0; i < m_nrOfSegments; i++)
        {
            m_segmentAngles.Add(360f * i / m_nrOfSegments);
        }
    }
}
