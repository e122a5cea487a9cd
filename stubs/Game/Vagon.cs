// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Vagon : MonoBehaviour
{
    public string m_name = "Cart";
    public float m_itemWeightMassFactor = 1f;

    /// <summary>True while a character is attached to the cart.</summary>
    public bool m_attached;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_name;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        m_attached = !m_attached;
        return true;
    }
}
