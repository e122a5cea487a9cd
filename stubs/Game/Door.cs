// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Door : MonoBehaviour
{
    public string m_name = "door";
    public ItemDrop m_keyItem;
    public ZNetView m_nview;

    /// <summary>0 closed, 1 or -1 open to either side.</summary>
    public int m_state;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_name;
    }

    /// <summary>
    /// Opens or closes without checking m_keyItem, unlike the game, where a locked door needs its
    /// key.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        if (m_state == 0)
        {
            Open();
        }
        else
        {
            m_state = 0;
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Open()
    {
        m_state = 1;
    }
}
