// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class ShieldGenerator : MonoBehaviour
{
    public string m_name = "$piece_shieldgenerator";
    public int m_maxFuel = 10;
    public float m_minShieldRadius = 10f;
    public float m_maxShieldRadius = 30f;

    private float m_fuel;
    private float m_radiusTarget;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_radiusTarget = m_minShieldRadius;
    }

    public float GetFuel()
    {
        return m_fuel;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateShield()
    {
        m_radiusTarget = m_fuel > 0f ? Mathf.Lerp(m_minShieldRadius, m_maxShieldRadius, m_fuel / Mathf.Max(1f, m_maxFuel)) : 0f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_name + " (" + Mathf.CeilToInt(m_fuel) + "/" + m_maxFuel + ")";
    }
}
