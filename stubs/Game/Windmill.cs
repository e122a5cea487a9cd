// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Windmill : MonoBehaviour
{
    /// <summary>Wind power, 0..1.</summary>
    public float m_power = 1f;

    public float GetPowerOutput()
    {
        return m_power;
    }
}
