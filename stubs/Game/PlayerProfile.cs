// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class PlayerProfile
{
    private bool m_haveCustomSpawnPoint;
    private Vector3 m_customSpawnPoint;

    public bool HaveCustomSpawnPoint()
    {
        return m_haveCustomSpawnPoint;
    }

    public Vector3 GetCustomSpawnPoint()
    {
        return m_customSpawnPoint;
    }

    public void ClearCustomSpawnPoint()
    {
        m_haveCustomSpawnPoint = false;
    }
}
