// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;

[Serializable]
public class AltBiome
{
    public string m_name = "";
    public Heightmap.Biome m_biome;
    public bool m_enabled = true;
    public string m_forceEnvironment = "";
    public string m_forceMusic = "";
    public List<ZoneSystem.ZoneVegetation> m_addVegetation = new List<ZoneSystem.ZoneVegetation>();
    public List<string> m_blockVegetationNames = new List<string>();
    public List<ZoneSystem.ZoneLocation> m_addLocations = new List<ZoneSystem.ZoneLocation>();
    public List<string> m_blockLocationNames = new List<string>();
    public List<object> m_spawn = new List<object>();
}
