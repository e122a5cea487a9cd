// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Fireplace : MonoBehaviour
{
    public string m_name = "Fire";
    public float m_startFuel = 3f;
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;
    public ItemDrop m_fuelItem;
    public ZNetView m_nview;

    /// <summary>Set by CheckUnderTerrain when something blocks the smoke above the fire.</summary>
    public bool m_blocked;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_name;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void CheckUnderTerrain()
    {
        RaycastHit hit;
        m_blocked = Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.up, out hit, 0.5f, -1);
    }
}
