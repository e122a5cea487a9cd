// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class LocationProxy : MonoBehaviour
{
    private GameObject m_instance;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool SpawnLocation(ZNetView view)
    {
        return m_instance != null;
    }
}
