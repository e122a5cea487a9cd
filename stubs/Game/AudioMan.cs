// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }
}
