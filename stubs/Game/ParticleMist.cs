// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class ParticleMist : MonoBehaviour
{
    public static ParticleMist instance;

    public ParticleSystem m_ps;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>True where mist lies; the stand-in world has no mist volumes.</summary>
    public static bool IsInMist(Vector3 p0)
    {
        return false;
    }
}
