// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;

public class SE_Frost : SE_Stats
{
    public float m_freezeTimeEnemy;
    public float m_freezeTimePlayer;
    public float m_minSpeedFactor;
    public List<ResistanceMultiplier> m_frostSlowMultipliers = new List<ResistanceMultiplier>();
}
