// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Beehive : MonoBehaviour
{
    public ItemDrop m_honeyItem;
    public int m_maxHoney = 4;
    public float m_secPerUnit = 10f;
    public ZNetView m_nview;

    /// <summary>Honey stored, 0..m_maxHoney.</summary>
    public int m_honeyLevel;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public int GetHoneyLevel()
    {
        return m_honeyLevel;
    }
}
