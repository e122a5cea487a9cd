// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public List<EnvSetup> m_environments = new List<EnvSetup>();
    public List<BiomeEnvSetup> m_biomes = new List<BiomeEnvSetup>();
    public float m_dayLengthSec = 1200f;

    /// <summary>Fraction of the day in 0..1; 0.5 is noon.</summary>
    public float m_smoothDayFraction = 0.5f;
    public long m_totalSeconds;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    public void AppendEnvironment(EnvSetup env)
    {
        m_environments.Add(env);
    }

    public void AppendBiomeSetup(BiomeEnvSetup biomeEnv)
    {
        m_biomes.Add(biomeEnv);
    }

    public bool CheckInteriorBuildingOverride()
    {
        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int GetDay()
    {
        return m_dayLengthSec > 0f ? (int)(m_totalSeconds / (long)m_dayLengthSec) : 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SkipToMorning()
    {
        long day = GetDay();
        m_totalSeconds = (day + 1) * (long)m_dayLengthSec + (long)(m_dayLengthSec * 0.25f);
        m_smoothDayFraction = 0.25f;
    }

    /// <summary>
    /// Nothing here advances m_smoothDayFraction, so the day stays at noon unless the host sets it,
    /// unlike the game, where it follows the clock.
    /// </summary>
    private static float DayFraction()
    {
        return instance != null ? instance.m_smoothDayFraction : 0.5f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsDay()
    {
        float fraction = DayFraction();
        return fraction >= 0.25f && fraction <= 0.75f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsAfternoon()
    {
        float fraction = DayFraction();
        return fraction >= 0.5f && fraction <= 0.75f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsNight()
    {
        return !IsDay();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsDaylight()
    {
        return IsDay();
    }

    /// <summary>
    /// Always false, like IsFreezing, unlike the game, where the current environment's cold and
    /// freezing flags decide.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsCold()
    {
        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsFreezing()
    {
        return false;
    }
}
