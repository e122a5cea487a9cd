// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Demister : MonoBehaviour
{
    public ParticleSystemForceField m_forceField;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
    }
}
