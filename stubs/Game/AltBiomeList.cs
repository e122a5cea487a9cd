// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class AltBiomeList : ScriptableObject
{
    public List<AltBiome> m_alts = new List<AltBiome>();
}
