// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class RuneStone : MonoBehaviour
{
    public string m_name = "Rune stone";
    public string m_text = "";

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
        return true;
    }
}
