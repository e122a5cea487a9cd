// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Floating : MonoBehaviour
{
    public float m_waterLevelOffset;
    public float m_forceDistance = 1f;
    public float m_force = 0.5f;
    public float m_balanceForceFraction = 0.02f;
    public float m_damping = 0.05f;

    /// <summary>Liquid surface height at the point; -10000 when no liquid volume covers it (the stand-in world has none).</summary>
    public static float GetLiquidLevel(Vector3 p, float waveFactor = 1f, LiquidType type = LiquidType.All)
    {
        return -10000f;
    }
}
