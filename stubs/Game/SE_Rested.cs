// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class SE_Rested : SE_Stats
{
    public float m_baseTTL = 300f;
    public float m_TTLPerComfortLevel = 60f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static int CalculateComfortLevel(Player player)
    {
        // No comfort pieces stand around a player here: the base level only.
        return player != null ? 1 : 0;
    }
}
