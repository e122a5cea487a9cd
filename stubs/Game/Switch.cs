// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Switch : MonoBehaviour
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);

    public delegate string TooltipCallback();

    public Callback m_onUse;
    public TooltipCallback m_onHover;
    public string m_hoverText = "";

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        // A held press always returns false here, whereas the game's switch can repeat its use
        // while held.
        if (hold)
        {
            return false;
        }
        return m_onUse == null || m_onUse(this, character, null);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_onHover != null ? m_onHover() : m_hoverText;
    }
}
