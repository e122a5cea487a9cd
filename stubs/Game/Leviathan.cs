// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Leviathan : MonoBehaviour
{
    public float m_leaveDelay = 5f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}
