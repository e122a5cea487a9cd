// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Bed : MonoBehaviour
{
    public Transform m_spawnPoint;
    public ZNetView m_nview;

    public long m_owner;
    public string m_ownerName = "";
    public Vector3 m_spawnPosition;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }

    /// <summary>
    /// This stub only refuses repeats, whereas the game's bed also handles claiming, setting the
    /// spawn point and sleeping.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool repeat, bool alt)
    {
        if (repeat)
        {
            return false;
        }
        return CheckWet(human as Player);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public long GetOwner()
    {
        return m_owner;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetOwnerName()
    {
        return m_ownerName;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Vector3 GetSpawnPoint()
    {
        return m_spawnPosition;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_ownerName;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool CheckWet(Player human)
    {
        return true;
    }
}
