// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSun,
        NotEnoughSpace,
        WrongBiome,
        NoAttachPiece,
        TooHot,
        TooCold
    }

    public string m_name = "Plant";
    public float m_growTime = 10f;
    public float m_growTimeMax = 2000f;
    public float m_growRadius = 1f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public ZNetView m_nview;

    public Status m_status = Status.Healthy;
    /// <summary>Seconds since planting, as the stand-in world keeps them.</summary>
    public double m_timeSincePlanted;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public Status GetStatus()
    {
        return m_status;
    }

    /// <summary>
    /// Returns m_growTime as is; the game picks a time between m_growTime and m_growTimeMax for
    /// each plant.
    /// </summary>
    public float GetGrowTime()
    {
        return m_growTime;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public double TimeSincePlanted()
    {
        return m_timeSincePlanted;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_name;
    }
}
