// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class CinematicsManager : MonoBehaviour
{
    public bool m_introOnStartup = true;
    public bool m_introPlayed;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        if (m_introOnStartup)
        {
            m_introPlayed = true;
        }
    }
}
