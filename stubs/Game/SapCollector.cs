// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class SapCollector : MonoBehaviour
{
    public float m_secPerUnit = 10f;
    public int m_maxLevel = 4;

    /// <summary>Units collected, 0..m_maxLevel.</summary>
    public int m_storedLevel;

    private int GetLevel()
    {
        return m_storedLevel;
    }
}
