// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class SapCollector : MonoBehaviour
{
    public float m_secPerUnit = 10f;
    public int m_maxLevel = 4;
}
