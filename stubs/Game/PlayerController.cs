// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return Player.m_localPlayer != null && Player.m_localPlayer.TakeInput();
    }
}
