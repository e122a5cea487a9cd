// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class WispSpawner : MonoBehaviour
{
    /// <summary>Seconds since the last wisp was spawned.</summary>
    public float m_spawnTimer;
}
